/*
 * Loads a child's application list from the server on a BackgroundWorker, exposes it for binding
 * with a case-insensitive name search, and collects toggled applications so they can be sent back
 * in one save. The Child constructor starts the load. DoWork fills only the backing field, and the
 * completed handler publishes it, copies it into _allApplications as the search source, and
 * switches the Loading and Show visibilities. Toggling an app records it once in
 * _changedApplications. The save command then sends each recorded app with the child's uuid and
 * afterwards asks the server to refresh blocked and allowed apps.
 */
using BackgroundService;
using Logger;
using ParentalControl.Command;
using ParentalControl.Resources;
using ParentalControl.Views.Base;
using RemoteServer.Core.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = RemoteServer.Core.Model.Application;

namespace ParentalControl.ViewModels
{
    public class ApplicationsViewModel : ViewModelBase
    {
        private Visibility _show = Visibility.Collapsed;
        /// <summary>
        /// Left at its default, Visibility.Visible, so the loading indicator shows until the first
        /// load completes.
        /// </summary>
        private Visibility _loading;
        private Visibility _emptyAppList = Visibility.Collapsed;
        private ObservableCollection<Application> _applicationsList = new ObservableCollection<Application>();
        private readonly Child _child;
        /// <summary>
        /// Unfiltered copy taken after loading; SearchApp filters this rather than
        /// ApplicationsList, so an empty query brings back the full list.
        /// </summary>
        private ObservableCollection<Application> _allApplications;
        /// <summary>
        /// Applications toggled since this view model was built, one entry each; nothing here
        /// clears it, so a later save sends earlier toggles again.
        /// </summary>
        private readonly List<Application> _changedApplications;
        /// <summary>
        /// Also defaults to Visibility.Visible; it is collapsed only when the loaded list turns out
        /// empty.
        /// </summary>
        private Visibility _collectedAppList;


        // used in view
        #region properties

        public Visibility Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                RaisePropertyChangedEvent("Loading");
            }
        }
        public Visibility Show
        {
            get => _show;
            set
            {
                _show = value;
                RaisePropertyChangedEvent("Show");
            }
        }

        public Visibility EmptyAppList
        {
            get => _emptyAppList;
            set
            {
                _emptyAppList = value;
                RaisePropertyChangedEvent("EmptyAppList");
            }
        }

        public Visibility CollectedAppList
        {
            get => _collectedAppList;
            set
            {
                _collectedAppList = value;
                RaisePropertyChangedEvent("CollectedAppList");
            }
        }

        public ObservableCollection<Application> ApplicationsList
        {
            get => _applicationsList;
            set
            {
                _applicationsList = value;
                RaisePropertyChangedEvent("ApplicationsList");
            }
        }

        private string _appName;

        public string AppName
        {
            get => _appName;
            set
            {
                _appName = value;
                RaisePropertyChangedEvent("AppName");
            }
        }

        #endregion

        /// <summary>
        /// Leaves _child and _changedApplications null and starts no load, so the commands need an
        /// instance built with a Child.
        /// </summary>
        public ApplicationsViewModel()
        {

        }

        public ApplicationsViewModel(Child child)
        {
            _child = child;
            _changedApplications = new List<Application>();

            Init();
        }

        // get child applications from server and insert it for view
        private void Init()
        {
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BackgroundWorkerOnDoWork;
            backgroundWorker.RunWorkerCompleted += OnWorkerCompleted;

            backgroundWorker.RunWorkerAsync();
        }

        // get application list
        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            // Blocks this worker thread on the async call; a null response, a null list or an
            // empty list leaves _applicationsList at its initial empty collection.
            var applications = SignalSender.Instance.GetApplications(_child.uuid).Result;
            if (applications?.applications != null && applications.applications.Count > 0)
            {
                // Writes the backing field rather than the property, so no change notification
                // comes from the worker thread; OnWorkerCompleted publishes it.
                _applicationsList = new ObservableCollection<Application>(applications.applications);
            }
        }

        private void OnWorkerCompleted(
            object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            ApplicationsList = _applicationsList ?? new ObservableCollection<Application>();
            // A separate copy, so later searches that replace ApplicationsList do not shrink the
            // search source.
            _allApplications = new ObservableCollection<Application>(ApplicationsList);

            Loading = Visibility.Hidden;
            Show = Visibility.Visible;

            if (ApplicationsList.Count == 0)
            {
                EmptyAppList = Visibility.Visible;
                CollectedAppList = Visibility.Collapsed;
            }
        }

        // search applications
        public ICommand SearchAppCommand
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    SearchApp();
                }, null);
            }
        }

        private void SearchApp()
        {
            // A null query leaves the list as it is, while an empty or whitespace query matches
            // every app because Contains("") is true. Example: AppName " Chr " becomes "chr" and
            // keeps "Chrome". _allApplications is null until loading completes.
            if (AppName != null)
            {
                ApplicationsList = new ObservableCollection<Application>(_allApplications
                    .Where(a => a.app_name.ToLower().Contains(AppName.Trim().ToLower())).ToList());
            }
        }

        public ICommand AllowBlockAppCommand
        {
            get
            {
                return new RelayCommand(AllowBlockApp, null);
            }
        }

        // get changed applications
        private async void AllowBlockApp(object o)
        {
            Loading = Visibility.Visible;
            Show = Visibility.Collapsed;
            // The command parameter must be the row's ToggleButton, whose DataContext is the
            // Application bound to that row.
            var app = (Application)((System.Windows.Controls.Primitives.ToggleButton)o).DataContext; // get application from row 

            // add changed application to the list
            _changedApplications.Remove(app);
            _changedApplications.Add(app);

            Loading = Visibility.Hidden;
            Show = Visibility.Visible;
        }

        public ICommand SaveApplicationsChangesCommand
        {
            get => new RelayCommand(Execute, null);
        }

        // update applications
        private async void Execute(object a)
        {
            // The refresh runs only after the save task has finished, that is, after every update
            // call has returned or the loop has stopped on an error.
            await SaveApplicationsChanges().ContinueWith(async o => { return await RefreshApps(); });
        }

        private async Task<bool> RefreshApps()
        {
            return await SignalSender.Instance.RefreshBlockedAllowsApps();
        }

        private async Task SaveApplicationsChanges()
        {
            Loading = Visibility.Visible;
            Show = Visibility.Collapsed;
            try
            {
                // Updates go out one at a time in toggle order. The first exception stops the
                // loop, so later apps are not sent, and only the stack trace is logged.
                foreach (var app in _changedApplications)
                {
                    await SignalSender.Instance.UpdateApplication(new Tuple<string, Application>(_child.uuid, app));
                }
            }
            catch (Exception e)
            {
                Log.Instance.Debug(e.StackTrace);
            }
            // Reached whether or not an update failed, so the view always leaves the loading
            // state.
            Loading = Visibility.Hidden;
            Show = Visibility.Visible;
        }
    }
}
