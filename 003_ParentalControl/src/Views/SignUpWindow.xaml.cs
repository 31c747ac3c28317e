/*
 * Code-behind for the two-step sign-up window. It greys out the system-menu close item, turns
 * minimising into closing, and disables the whole form while a probe download of a fixed web page
 * fails. Password, repeat and PIN boxes are copied into the view model as SecureString, and each
 * key, password or checkbox change re-runs that step's validation to toggle the step's submit
 * button. Connectivity is checked once at start-up on a worker thread and again on every network
 * address change, so UI changes go through the dispatcher. Closing without a completed
 * registration reopens SignInWindow.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;
using FontAwesome.WPF;
using Logger;
using ParentalControl.Helpers;
using ParentalControl.ViewModels;
using ParentalControl.Localization;

namespace ParentalControl.Views
{
    public partial class SignUpWindow
    {
        /// <summary>
        /// Set once the offline message box has been shown and cleared after a successful probe, so
        /// repeated address changes during one outage show the box only once.
        /// </summary>
        private bool _showed;
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;

        private const uint SC_CLOSE = 0xF060;

        [DllImport("user32.dll")] private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")] private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// The native handle exists only from this point, so the system-menu change cannot be made
        /// in the constructor; greying SC_CLOSE disables the Close entry of that menu.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var handle = new WindowInteropHelper(this).Handle;
            var hMenu = GetSystemMenu(handle, false);
            if (hMenu != IntPtr.Zero)
            {
                EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
            }
        }

        /// <summary>
        /// Static and set in the constructor; nothing shown clears it, so after the first window it
        /// stays true and only gates the offline message box.
        /// </summary>
        public static bool IsOpened { get; private set; }

        /// <summary>
        /// Minimising is handled as closing, which also runs OnClosing and can bring SignInWindow
        /// back.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Minimized:
                    Close();
                    break;
            }
        }

        private readonly ViewModels.SignUpViewModel _viewModel;
        public SignUpWindow()
        {
            IsOpened = true;
            InitializeComponent();
            // The view model receives the tab control and both tab items so it can switch from
            // step 1 to step 2 itself.
            _viewModel = new SignUpViewModel(StepsTabControl, Step1, Step2);
            DataContext = _viewModel;
            _viewModel.VerifyLoginErrorTextBlock = VerifyLoginError;
            _viewModel.VerifyPasswordErrorTextBlock = VerifyPasswordError;
            if (VerifyPasswordError != null)
            {
                // Raising LiveRegionChanged on the password error block lets assistive technology
                // announce it; a peer is created when none exists yet.
                var peer = UIElementAutomationPeer.FromElement(VerifyPasswordError) ?? UIElementAutomationPeer.CreatePeerForElement(VerifyPasswordError);
                peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
            NetworkChange.NetworkAddressChanged += AddressChangedCallback;
            // The first check runs off the UI thread because DownloadString blocks;
            // NetworkAddressChanged callbacks also arrive on non-UI threads.
            Task.Run(() =>
            {
                AddressChangedCallback(null, EventArgs.Empty);
            });


        }
      
        private void AddressChangedCallback(object sender, EventArgs e)
        {               
            CheckInternetConnection();
        }
      
        /// <summary>
        /// The form is disabled before the blocking download, so it stays unusable until the probe
        /// ends; any exception counts as offline. Example: two failed probes in a row show the
        /// message box once, and a later success re-enables the form and resets _showed.
        /// </summary>
        private void CheckInternetConnection()
        {
            try
            {
                EnableOpenedWindow(false);
                var client = new WebClient();
                client.DownloadString(new Uri("http://www.microsoft.com"));                     
                EnableOpenedWindow(true);
                _showed = false;
            }
            catch (Exception)
            {
                EnableOpenedWindow(false);
                if (!_showed)
                {
                    if (IsOpened)
                    {         
                        _showed = true;
                        MessageBox.Show(LocalizationManager.Instance.GetValue("NoInternetAccess", true),
                            "mOchrona",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the calling background thread waits until the UI
        /// thread has applied the change.
        /// </summary>
        private void EnableOpenedWindow(bool enable)
        {
            Dispatcher.Invoke(() =>
            {
                MainStackPanel.IsEnabled = enable;               
            });
        }

        /// <summary>
        /// Handles both password boxes and always copies both SecurePassword values. The null
        /// checks cover the event firing during InitializeComponent, before _viewModel is assigned.
        /// Step 1 is enabled only for a valid e-mail and two non-blank passwords that IsEqualTo
        /// reports equal.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.Password = Password.SecurePassword;
                _viewModel.PasswordRepeat = PasswordRepeat.SecurePassword;
            }           
            if (_viewModel != null)
            {
                _viewModel.VerifyPasswordError = Visibility.Collapsed;

                if (Helpers.Email.IsValid(Email.Text) && !string.IsNullOrWhiteSpace(Password.Password) &&
                    !string.IsNullOrWhiteSpace(PasswordRepeat.Password) &&
                    Password.SecurePassword.IsEqualTo(PasswordRepeat.SecurePassword))
                {
                    if (_viewModel != null) _viewModel.SignUpStep1ButtonEnable = true;
                }
                else if (_viewModel != null) _viewModel.SignUpStep1ButtonEnable = false;
            }
        }

        /// <summary>
        /// Applies the same step 1 rule on key release in the repeat box. On success it sets the
        /// button's IsEnabled directly; on failure it sets the bound view-model property.
        /// </summary>
        private void ValidationStep1_OnKeyUp(object sender, KeyEventArgs e)
        {
            _viewModel.VerifyPasswordError = Visibility.Collapsed;

            if (Helpers.Email.IsValid(Email.Text) && !string.IsNullOrWhiteSpace(Password.Password) &&
                !string.IsNullOrWhiteSpace(PasswordRepeat.Password) &&
                Password.SecurePassword.IsEqualTo(PasswordRepeat.SecurePassword))
            {
                SignUpStep1Button.IsEnabled = true;
            }
            else _viewModel.SignUpStep1ButtonEnable = false;
        }

        /// <summary>
        /// Hides any earlier step 2 error, recomputes the button state and stores the PIN as a
        /// SecureString.
        /// </summary>
        private void ValidationStep2_OnKeyUp(object sender, KeyEventArgs e)
        {
            _viewModel.Step2Error = Visibility.Collapsed;

            _viewModel.SignUpStep2ButtonEnable = IsValidStep2Data();
            _viewModel.PinPassword = Pin.SecurePassword;
        }

        private void Accept_Change(object sender, RoutedEventArgs e)
        {
            _viewModel.Step2Error = Visibility.Collapsed;

            // An indeterminate checkbox (IsChecked null) counts as not accepted.
            _viewModel.Accepted = Accept.IsChecked.GetValueOrDefault();
            _viewModel.SignUpStep2ButtonEnable = IsValidStep2Data();
        }

        /// <summary>
        /// Step 2 rule: terms accepted, a non-blank name with no digits, and a PIN of 4 to 8
        /// characters, all digits. Example: "Anna" with "1234" passes; "Anna2", "12a4" or "123"
        /// fail. An empty PIN passes All but fails the length check.
        /// </summary>
        private bool IsValidStep2Data()
        {
            return _viewModel.Accepted &&
                   !string.IsNullOrWhiteSpace(Username.Text) && !Username.Text.Any(char.IsDigit) &&
                   Pin.Password.All(char.IsDigit) && Pin.Password.Length >= 4 && Pin.Password.Length <= 8;
        }

        /// <summary>
        /// Closing is never cancelled here; when the view model reports no completed registration,
        /// the sign-in window is opened in its place.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_viewModel.Registered)
            {
                var window = new SignInWindow();
                window.Show();
            }
        }

        /// <summary>
        /// Opens the localized policy address through the shell's default handler instead of the
        /// hyperlink's NavigateUri; setting Handled stops any further handling of the event.
        /// </summary>
        private void Hyperlink_RequestNavigatePolicy(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(LocalizationManager.Instance.GetValue("Policy", true))
            { UseShellExecute = true });
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigateTerms(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(LocalizationManager.Instance.GetValue("Terms", true))
            { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
