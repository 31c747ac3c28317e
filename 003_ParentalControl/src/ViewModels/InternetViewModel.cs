/*
 * Shows one child's web filter settings, meaning the category list and the allow/block URL list,
 * and sends changes to the remote service. A BackgroundWorker does the first load into the backing
 * fields, and its completion handler publishes them through the bound properties. Every command
 * then follows the same pattern. It sets Loading visible and Show collapsed, awaits a SignalSender
 * call keyed by the child's uuid, reloads the URL list if that list could have changed, and then
 * restores Loading hidden and Show visible.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;
using ParentalControl.Views;
using System.Threading.Tasks;
using ParentalControl.Command;
using ParentalControl.Localization;
using ParentalControl.Views.Base;
using Logger;
using RemoteServer.Core;
using RemoteServer.Core.Model;

namespace ParentalControl.ViewModels
{
    public class InternetViewModel : ViewModelBase
    {
        /// <summary>
        /// Left at default(Visibility), which is Visible, so the loading indicator shows from
        /// construction until the first load completes.
        /// </summary>
        private Visibility _loading;
        /// <summary>
        /// Only its uuid is read; every remote call in this class is keyed by it.
        /// </summary>
        private readonly Child _child;
        private Visibility _show = Visibility.Collapsed;
        private Visibility _verify = Visibility.Collapsed;
        private string _title;
        private string _url;
        private string _categoryResult;

        private ObservableCollection<Category> _categoriesList = new ObservableCollection<Category>();
        private ObservableCollection<UrlItem> _urls = new ObservableCollection<UrlItem>();


        public Visibility Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                RaisePropertyChangedEvent("Loading");
            }
        }

        public Visibility Show
        {
            get { return _show; }
            set
            {
                _show = value;
                RaisePropertyChangedEvent("Show");
            }
        }

        public Visibility Verify
        {
            get { return _verify; }
            set
            {
                _verify = value;
                RaisePropertyChangedEvent("Verify");
            }
        }

        public string Title
        {
            get => _title ?? string.Empty;
            set
            {
                _title = value;
                RaisePropertyChangedEvent("Title");
            }
        }

        public string Url
        {
            get => _url ?? string.Empty;
            set
            {
                _url = value;
                RaisePropertyChangedEvent("Url");
            }
        }

        public ObservableCollection<Category> CategoriesList
        {
            get => _categoriesList;
            set
            {
                _categoriesList = value;
                RaisePropertyChangedEvent("CategoriesList");
            }
        }

        public ObservableCollection<UrlItem> Urls
        {
            get => _urls;
            set
            {
                _urls = value;
                RaisePropertyChangedEvent("Urls");
            }
        }

        public string CategoryResult
        {
            get => _categoryResult ?? string.Empty;
            set
            {
                _categoryResult = value;
                RaisePropertyChangedEvent("CategoryResult");
            }
        }

        public InternetViewModel(Child child)
        {
            _child = child;
            Init();
        }

        /// <summary>
        /// BackgroundWorker runs DoWork on a pool thread, and when the view model is created on the
        /// UI thread, RunWorkerCompleted comes back on that thread.
        /// </summary>
        private void Init()
        {
            var worker = new BackgroundWorker();
            worker.DoWork += BackgroundWorkerOnDoWork;
            worker.RunWorkerCompleted += OnWorkerCompleted;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Writes only the backing fields, so no change notification is raised from the worker
        /// thread. The blocking .Result calls rethrow any remote failure, and that exception
        /// reaches OnWorkerCompleted as Error.
        /// </summary>
        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            var categories = BackgroundService.SignalSender.Instance.GetCategories(_child.uuid).Result;

            // A null response or a null list keeps the empty collection created at field
            // initialisation.
            if (categories?.categories_list != null)
            {
                _categoriesList = new ObservableCollection<Category>(categories.categories_list);
            }

            var urls = BackgroundService.SignalSender.Instance.GetBlackWhiteList(_child.uuid).Result;

            if (urls?.urls != null)
            {
                _urls = new ObservableCollection<UrlItem>(urls.urls);
            }
        }

        /// <summary>
        /// Publishes whatever was loaded before any failure, then hides the spinner. Show turns
        /// visible only when DoWork finished without error, so a failed load leaves the content
        /// collapsed.
        /// </summary>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            CategoriesList = _categoriesList ?? new ObservableCollection<Category>();
            Urls = _urls ?? new ObservableCollection<UrlItem>();
            Loading = Visibility.Hidden;
            if (runWorkerCompletedEventArgs.Error != null)
            {
                Log.Instance.Debug(runWorkerCompletedEventArgs.Error.StackTrace);
                return;
            }
            Show = Visibility.Visible;
        }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand around an async lambda.
        /// </summary>
        public ICommand SaveInternetChangesCommand => new RelayCommand(async _ => await SaveInternetChanges());

        private async Task SaveInternetChanges()
        {
            Loading = Visibility.Visible;
            Show = Visibility.Collapsed;

            // Sends a snapshot of the whole bound category list in one call. The list is not
            // reloaded afterwards, so the view keeps the local objects.
            await BackgroundService.SignalSender.Instance.SetCategories(
                new Tuple<string, CategoriesList>(_child.uuid,
                    new CategoriesList(CategoriesList.ToList())));

            Loading = Visibility.Hidden;
            Show = Visibility.Visible;
        }

        public ICommand AllowBlockUrlCommand => new RelayCommand(async o => await AllowBlockUrl(o));
        public ICommand DeleteUrlCommand => new RelayCommand(async o => await DeleteUrl(o));

        /// <summary>
        /// Expects the command parameter to be a ToggleButton whose DataContext is a UrlItem; any
        /// other parameter makes the casts throw. The item is sent as it stands, and LoadList then
        /// replaces the whole bound list with the server's copy.
        /// </summary>
        private async Task AllowBlockUrl(object o)
        {
            Loading = Visibility.Visible;
            Show = Visibility.Collapsed;

            var button = (ToggleButton)o;
            var url = (UrlItem)button.DataContext;
            await BackgroundService.SignalSender.Instance.SetBlackWhiteList(new Tuple<string, UrlItem>(_child.uuid, url));
            await LoadList();

            Loading = Visibility.Hidden;
            Show = Visibility.Visible;
        }

        private async Task DeleteUrl(object o)
        {
            Loading = Visibility.Visible;
            Show = Visibility.Collapsed;

            // The button is disabled before the request is sent, and this method never re-enables
            // it.
            var button = (Button)o;
            button.IsEnabled = false;
            var url = (UrlItem)button.DataContext;

            await BackgroundService.SignalSender.Instance.DeleteBlackWhiteUrl(new Tuple<string, string>(_child.uuid, url.url));
            await LoadList();

            Loading = Visibility.Hidden;
            Show = Visibility.Visible;
        }

        public ICommand AllowUrlCommand => new RelayCommand(async _ => await AllowUrl());
        public ICommand BlockUrlCommand => new RelayCommand(async _ => await BlockUrl());

        private async Task AllowUrl()
        {
            Loading = Visibility.Visible;
            Show = Visibility.Collapsed;

            // Builds a new entry from the typed Url with the "allow" action. The Url getter turns
            // null into an empty string, so an empty field sends an empty URL. The field is
            // cleared only after the reload.
            await BackgroundService.SignalSender.Instance.SetBlackWhiteList(new Tuple<string, UrlItem>(_child.uuid, new UrlItem(Url, "allow")));
            await LoadList();

            Loading = Visibility.Hidden;
            Show = Visibility.Visible;
            Url = string.Empty;
        }

        private async Task BlockUrl()
        {
            Loading = Visibility.Visible;
            Show = Visibility.Collapsed;

            // Same flow as AllowUrl, with the "block" action.
            await BackgroundService.SignalSender.Instance.SetBlackWhiteList(new Tuple<string, UrlItem>(_child.uuid, new UrlItem(Url, "block")));
            await LoadList();
            Loading = Visibility.Hidden;
            Show = Visibility.Visible;
            Url = string.Empty;
        }

        /// <summary>
        /// The await resumes on the caller's context, so Urls is assigned on the UI thread. If the
        /// response has no urls, the current list stays on screen.
        /// </summary>
        private async Task LoadList()
        {
            var urls = await BackgroundService.SignalSender.Instance.GetBlackWhiteList(_child.uuid);

            if (urls?.urls != null)
            {
                _urls = new ObservableCollection<UrlItem>(urls.urls);
                Urls = _urls;
            }
        }

        public ICommand VerifyUrlCommand => new RelayCommand(async _ => await VerifyUrl());

        private async Task VerifyUrl()
        {
            // Hides the previous verification result before the request, so a stale category is
            // never shown next to a new query.
            Verify = Visibility.Collapsed;
            Loading = Visibility.Visible;
            Show = Visibility.Collapsed;
            var category = await BackgroundService.SignalSender.Instance.VerifyWebsite(new Tuple<string, string>(_child.uuid, Url));

            // A null category restores the content but leaves Verify collapsed, so no result line
            // appears.
            if (category == null)
            {
                Loading = Visibility.Hidden;
                Show = Visibility.Visible;
                return;
            }

            Loading = Visibility.Hidden;
            Show = Visibility.Visible;
            Verify = Visibility.Visible;
            CategoryResult = category;
        }
    }
}
