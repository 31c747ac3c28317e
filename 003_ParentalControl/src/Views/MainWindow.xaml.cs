/*
 * Main window that hosts pages in NavigationFrame. It applies the stored language, or keeps the
 * current culture, and opens LocalAccountsPage, or SettingsPage when openSettingsWithLang is
 * non-empty. Its menu buttons navigate to new page instances, passing LocalAccountsPage.Child to
 * the child-specific pages. The system Close item is grayed, minimizing closes the window, and a
 * connectivity check at start and on each network address change enables MainStackPanel only after
 * a download succeeds. The static IsOpened flag and the network subscription last until OnClosed.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ParentalControl.Localization;
using ParentalControl.ViewModels;
using WindowInteropHelper = System.Windows.Interop.WindowInteropHelper;

namespace ParentalControl.Views
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Limits the no-internet message to once per run of failures; a successful check clears
        /// it.
        /// </summary>
        private bool _showed;
        /// <summary>
        /// Never null after the constructor, because it falls back to a Lang built from the current
        /// culture name. Every page receives its SelectedLanguage.
        /// </summary>
        private Repository.Model.Lang _selectedLang;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        private const uint SC_CLOSE = 0xF060;

        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;

        public static bool IsOpened { get; private set; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var hwnd = new WindowInteropHelper(this).Handle;
            var menu = GetSystemMenu(hwnd, false);
            if (menu != IntPtr.Zero)
                EnableMenuItem(menu, SC_CLOSE, MF_GRAYED);
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Normal:
                    break;
                case WindowState.Minimized:
                    Close();
                    break;
                case WindowState.Maximized:
                    break;
                default:
                    break;
            }
        }

        public MainWindow(string openSettingsWithLang = "")
        {
            IsOpened = true;
            var viewModel = new MainViewModel();
            // The view model handles this window's Closing event directly.
            Closing += viewModel.OnWindowClosing;
            DataContext = viewModel;

            // The localization culture is set before InitializeComponent so it is in effect while
            // the XAML is loaded.
            _selectedLang = BackgroundService.SignalSender.Instance.GetLang();
            if (_selectedLang != null)
            {
                LocalizationManager.Instance.CurrentCulture = CultureInfo.GetCultureInfo(_selectedLang.SelectedLanguage);
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(_selectedLang.SelectedLanguage);
            }
            else
            {
                _selectedLang = new Repository.Model.Lang(LocalizationManager.Instance.CurrentCulture.Name);
            }

            InitializeComponent();

            // Only whether openSettingsWithLang is empty matters; its value is never used as a
            // language.
            if (string.IsNullOrEmpty(openSettingsWithLang))
            {
                NavigationFrame.Navigate(new LocalAccountsPage(this, _selectedLang.SelectedLanguage));
            }
            else
            {
                NavigationFrame.Navigate(new SettingsPage(this, _selectedLang.SelectedLanguage));
            }

            NetworkChange.NetworkAddressChanged += AddressChangedCallback;
            // The first check runs off the UI thread. Later checks run on whichever thread raises
            // NetworkAddressChanged.
            Task.Run(() =>
            {
                AddressChangedCallback(null, EventArgs.Empty);
            });
        }

        private void AddressChangedCallback(object sender, EventArgs e)
        {
            CheckInternetConnection();
        }

        private void CheckInternetConnection()
        {
            try
            {
                EnableOpenedWindow(false);
                using (var webClient = new WebClient())
                {
                    webClient.DownloadString("http://www.microsoft.com");
                }
                EnableOpenedWindow(true);
                _showed = false;
            }
            catch (Exception e)
            {
                EnableOpenedWindow(false);
                // The failure reason is logged at info level, and the message box shows only while
                // the window is open and only if it hasn't been shown since the last success.
                Logger.Log.Instance.Info(e.Message);
                if (!_showed && IsOpened)
                {
                    _showed = true;
                    MessageBox.Show(LocalizationManager.Instance.GetValue("NoInternetAccess", true), "fenvaZa",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void EnableOpenedWindow(bool enable)
        {
            Dispatcher.Invoke(() =>
            {
                MainStackPanel.IsEnabled = enable;
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Clears the static flag and unsubscribes, so later network changes run no check for
            // this window.
            IsOpened = false;
            NetworkChange.NetworkAddressChanged -= AddressChangedCallback;
        }

        private void TabsControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tab = (TabControl) e.Source;
            var tabItem = (TabItem) tab?.Items[tab.SelectedIndex];
        }

        private void ButtonProfiles_OnClick(object sender, RoutedEventArgs e)
        {
            // Each button builds a new page instance, so no page's state is kept across
            // navigation.
            NavigationFrame.Navigate(new LocalAccountsPage(this, _selectedLang.SelectedLanguage));
        }

        private void ButtonInternet_OnClick(object sender, RoutedEventArgs e)
        {
            // LocalAccountsPage.Child is the child chosen most recently, and it is null if none
            // has been chosen yet.
            NavigationFrame.Navigate(new InternetPage(LocalAccountsPage.Child, _selectedLang.SelectedLanguage));
        }

        private void ButtonApplications_OnClick(object sender, RoutedEventArgs e)
        {
            NavigationFrame.Navigate(new ApplicationsPage(LocalAccountsPage.Child, _selectedLang.SelectedLanguage));
        }

        private void ButtonSettings_OnClick(object sender, RoutedEventArgs e)
        {
            NavigationFrame.Navigate(new SettingsPage(this, _selectedLang.SelectedLanguage));
        }

        private void ButtonRequests_OnClick(object sender, RoutedEventArgs e)
        {
            NavigationFrame.Navigate(new RequestsPage(this, LocalAccountsPage.Child, _selectedLang.SelectedLanguage));
        }
    }
}
