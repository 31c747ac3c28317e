/*
 * Window for requesting a password-reset link. The user enters an email, which is validated on
 * each key release and copied into ForgotPasswordViewModel. Its system-menu Close item is grayed
 * out, and minimizing closes the window. A connectivity check runs once at start on a worker
 * thread and again on every network address change; the main panel is enabled only after a
 * successful check, and a no-internet message shows once per run of failures. Closing without a
 * sent link opens a new SignInWindow.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ParentalControl.Helpers;
using ParentalControl.Localization;
using ParentalControl.ViewModels;
using WindowInteropHelper = System.Windows.Interop.WindowInteropHelper;

namespace ParentalControl.Views
{
    /// <summary>
    ///     Interaction logic for ForgotPasswordWindow.xaml
    /// </summary>
    public partial class ForgotPasswordWindow
    {
        /// <summary>
        /// True once the no-internet message has been shown. A successful check clears it, so the
        /// next failure shows the message again.
        /// </summary>
        private bool _showed;
        private readonly ForgotPasswordViewModel _viewModel;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// Win32 system-command ID of the Close menu item; MF_GRAYED disables and grays that item.
        /// </summary>
        private const uint SC_CLOSE = 0xF060;

        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;

        /// <summary>
        /// Static flag that is true from construction until closing. CheckInternetConnection reads
        /// it so the message box doesn't appear after closing has begun.
        /// </summary>
        public static bool IsOpened { get; private set; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists only from OnSourceInitialized on, so the system menu is
            // fetched here. Passing false returns the current menu for changing rather than
            // resetting it.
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
                // Minimizing closes the window, which through OnClosing returns to sign-in unless
                // a link was sent.
                case WindowState.Minimized:
                    Close();
                    break;
                case WindowState.Maximized:
                    break;
                default:
                    break;
            }
        }

        public ForgotPasswordWindow()
        {
            IsOpened = true;
            InitializeComponent();

            _viewModel = new ForgotPasswordViewModel();
            DataContext = _viewModel;

            NetworkChange.NetworkAddressChanged += AddressChangedCallback;
            // The first check runs on a thread-pool thread so the download doesn't block the
            // constructor.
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
                // The panel is disabled while the check runs, and a download that throws for any
                // reason counts as no connection.
                EnableOpenedWindow(false);
                using (var webClient = new WebClient())
                {
                    webClient.DownloadString("http://www.microsoft.com");
                }
                EnableOpenedWindow(true);
                _showed = false;
            }
            catch (Exception)
            {
                EnableOpenedWindow(false);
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
            // The callers run on non-UI threads, so the panel change is marshalled through the
            // dispatcher; Invoke waits until it is done.
            Dispatcher.Invoke(() =>
            {
                MainStackPanel.IsEnabled = enable;
            });
        }

        private void BackButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Email_OnKeyUp(object sender, KeyEventArgs e)
        {
            // The button is enabled only for a non-empty address that Email.IsValid accepts. The
            // text is copied to the view model on every key release regardless.
            ForgotPasswordButton.IsEnabled = !string.IsNullOrEmpty(Email.Text) && ParentalControl.Helpers.Email.IsValid(Email.Text);
            _viewModel.Email = Email.Text;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            IsOpened = false;
            // Unsubscribing from the static NetworkChange event stops further checks for this
            // window.
            NetworkChange.NetworkAddressChanged -= AddressChangedCallback;
            if (!_viewModel.SentLink)
            {
                var signInWindow = new SignInWindow();
                signInWindow.Show();
            }
        }
    }
}
