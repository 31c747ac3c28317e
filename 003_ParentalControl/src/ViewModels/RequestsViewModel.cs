/*
 * Loads one child's app and website requests from the server on a BackgroundWorker and turns them
 * into RequestItem rows in RequestList. Clicking a row hides the list and shows that item's
 * detail. Allow or Block sends the decision for the selected item and then reloads the list
 * through Init. Loading, Show and ShowDetail are visibility flags that the view uses to switch
 * between the list, the detail panel and a loading overlay. The raw server reply is passed from
 * the worker thread to the completion handler through the LoadedRequests property.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BackgroundService;
using Logger;
using ParentalControl.Command;
using ParentalControl.Views.Base;
using RemoteServer.Core.Model;
using Child = RemoteServer.Core.Model.Child;

#endregion

namespace ParentalControl.ViewModels
{
    public class RequestsViewModel : ViewModelBase
    {
        private readonly Child _child;
        private Visibility _showDetail = Visibility.Collapsed;
        private RequestItem _selectedRequestItem;
        /// <summary>
        /// These two start at Visibility's default value, Visible, until code sets them.
        /// </summary>
        private Visibility _loading;
        private Visibility _show;
        private ObservableCollection<RequestItem> _requestsList = new ObservableCollection<RequestItem>();

        public RequestItem SelectedRequestItem
        {
            get => _selectedRequestItem;
            set
            {
                _selectedRequestItem = value;
                RaisePropertyChangedEvent();
            }
        }

        public Visibility Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                RaisePropertyChangedEvent();
            }
        }

        public Visibility Show
        {
            get => _show;
            set
            {
                _show = value;
                RaisePropertyChangedEvent();
            }
        }

        public Visibility ShowDetail
        {
            get => _showDetail;
            set
            {
                _showDetail = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// Written on the worker thread and read in OnWorkerCompleted; when it is null, the list
        /// comes out empty.
        /// </summary>
        private Request LoadedRequests { get; set; }

        public ObservableCollection<RequestItem> RequestList
        {
            get => _requestsList;
            set
            {
                _requestsList = value;
                RaisePropertyChangedEvent();
            }
        }

        public RequestsViewModel(Child child)
        {
            _child = child;
            Init();
        }

        /// <summary>
        /// Called from the constructor and again after each Allow or Block, and starts a new worker
        /// every time. The catch covers only setting up and starting the worker; errors thrown
        /// inside DoWork reach OnWorkerCompleted through its event args.
        /// </summary>
        private void Init()
        {
            try
            {
                Loading = Visibility.Visible;

                var bkw = new BackgroundWorker();
                bkw.DoWork += BackgroundWorkerOnDoWork;
                bkw.RunWorkerCompleted += OnWorkerCompleted;
                bkw.RunWorkerAsync();
            }
            catch (Exception e)
            {
                Log.Instance.Debug(e.StackTrace);
            }
        }

        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            // Blocks the worker thread on the async call through Result, which keeps the UI thread
            // free while the request runs.
            LoadedRequests = SignalSender.Instance.GetRequests(_child.uuid).Result;
        }

        /// <summary>
        /// Builds a fresh list with application requests first, then URL requests, and replaces
        /// RequestList with it. A null reply or null sub-lists simply add nothing.
        /// </summary>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var requests = new List<RequestItem>();

            if (LoadedRequests != null)
            {
                if (LoadedRequests.application_requests != null)
                {
                    foreach (var app in LoadedRequests.application_requests)
                    {
                        // The timestamp counts seconds from the Unix epoch, with no time-zone
                        // conversion; for example, 86400 becomes "1970-01-02 00:00:00".
                        var dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                        var unixTime = dtDateTime.AddSeconds(app.timestamp);

                        requests.Add(new RequestItem(
                            ParentalControl.Localization.LocalizationManager.Instance.GetValue("ApplicationsApplication"),
                            app.request_id,
                            app.app_id,
                            app.app_name,
                            app.app_icon,
                            app.category,
                            unixTime.ToString("yyyy-MM-dd HH:mm:ss")));
                    }
                }

                if (LoadedRequests.url_requests != null)
                {
                    foreach (var url in LoadedRequests.url_requests)
                    {
                        var dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                        var unixTime = dtDateTime.AddSeconds(url.timestamp);

                        // URL requests have no app id, so the id is empty. The icon is a
                        // favicon-service address with the request's url appended as-is.
                        requests.Add(new RequestItem(
                            ParentalControl.Localization.LocalizationManager.Instance.GetValue("InternetPage"),
                            url.request_id,
                            string.Empty,
                            url.url,
                            $"https://www.google.com/s2/favicons?sz=128&domain_url={url.url}",
                            url.category,
                            unixTime.ToString("yyyy-MM-dd HH:mm:ss")));
                    }
                }
            }
            
            // Replacing the whole collection raises one property-changed for RequestList; Loading
            // is then Hidden rather than Collapsed.
            RequestList = new ObservableCollection<RequestItem>(requests);
            Loading = Visibility.Hidden;
        }

        public ICommand ShowItemDetailCommand => new RelayCommand(ShowItemDetail);

        /// <summary>
        /// The command parameter must be the clicked Button, with a RequestItem as its DataContext;
        /// any other parameter throws InvalidCastException.
        /// </summary>
        private void ShowItemDetail(object obj)
        {
            Show = Visibility.Collapsed;
            ShowDetail = Visibility.Visible;
            var btn = (Button) obj;
            SelectedRequestItem = (RequestItem) btn.DataContext;
        }

        public ICommand AllowCommand => new RelayCommand(async o => await Allow(o));

        /// <summary>
        /// Sends the selected item's RequestId with true; SelectedRequestItem must be set, which
        /// ShowItemDetail does. Init sets Loading to Visible again right after it is hidden, so the
        /// overlay stays up until the reload finishes.
        /// </summary>
        private async Task<bool> Allow(object obj)
        {
            Loading = Visibility.Visible;
            var res = await SignalSender.Instance.SetRequest((SelectedRequestItem.RequestId, true));
            Loading = Visibility.Hidden;
            Init();
            Show = Visibility.Visible;
            ShowDetail = Visibility.Collapsed;
            return res;
        }

        public ICommand BlockCommand => new RelayCommand(async o => await Block(o));

        /// <summary>
        /// Same flow as Allow, but sends false for the selected request.
        /// </summary>
        private async Task<bool> Block(object obj)
        {
            Loading = Visibility.Visible;
            var res = await SignalSender.Instance.SetRequest((SelectedRequestItem.RequestId, false));
            Loading = Visibility.Hidden;
            Init();
            Show = Visibility.Visible;
            ShowDetail = Visibility.Collapsed;
            return res;
        }

        public ICommand BackCommand => new RelayCommand(Back);

        /// <summary>
        /// Returns from the detail view to the list; SelectedRequestItem keeps its value.
        /// </summary>
        private void Back(object obj)
        {
            Show = Visibility.Visible;
            ShowDetail = Visibility.Collapsed;
        }
    }
}
