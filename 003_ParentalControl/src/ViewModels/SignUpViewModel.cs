/*
 * Runs a two-tab sign-up window. Step one checks the email and both passwords on the client, then
 * asks the server about the email. If it passes, the first tab is disabled and the tab control
 * moves to the second tab. Step two builds a registration record from the fields and sends it. On
 * success it waits two seconds, closes this window and opens a SignInWindow. The view passes in
 * the tab control and both tabs, so this class moves between steps by setting their selection and
 * enabled state itself. Each Visibility and bool property raises property-changed so the bound
 * indicators and buttons update.
 */
#region

using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using BackgroundService;
using ParentalControl.Command;
using ParentalControl.Helpers;
using ParentalControl.Views;
using ParentalControl.Views.Base;
using RemoteServer.Core;
using RemoteServer.Core.Model;

#endregion

namespace ParentalControl.ViewModels
{
    public class SignUpViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplied by the view through the constructor; SignUpStep1 changes their selection and
        /// enabled state to move from step one to step two.
        /// </summary>
        private readonly TabControl _tab;
        private readonly TabItem _step1Tab;
        private readonly TabItem _step2Tab;
        /// <summary>
        /// Every indicator starts Collapsed, so no error, spinner or success mark shows until a
        /// step sets it.
        /// </summary>
        private Visibility _verifyPasswordError = Visibility.Collapsed;
        private Visibility _step1Loading = Visibility.Collapsed;
        private Visibility _verifyLoginPasswordError = Visibility.Collapsed;
        private Visibility _verifyLoginError = Visibility.Collapsed;
        private Visibility _step1Passed = Visibility.Collapsed;
        private Visibility _step2Error = Visibility.Collapsed;
        private Visibility _step2Loading = Visibility.Collapsed;
        private Visibility _step2Passed = Visibility.Collapsed;
        private bool _signUpStep1ButtonEnable;
        private bool _signUpStep2ButtonEnable;
        private string _email;
        private string _username;
        private bool _acceptSocialMediaLogin;

        public bool Accepted { get; set; }

        public bool Registered { get; set; }

        /// <summary>
        /// Set by the view; read only through SecureStringToString, which throws
        /// ArgumentNullException when given null, so Password and PasswordRepeat must be set before
        /// step one runs and PinPassword before step two.
        /// </summary>
        public SecureString Password { get; set; }

        public SecureString PasswordRepeat { get; set; }

        public SecureString PinPassword { get; set; }

        public bool SignUpStep1ButtonEnable
        {
            get => _signUpStep1ButtonEnable;
            set
            {
                _signUpStep1ButtonEnable = value;
                RaisePropertyChangedEvent();
            }
        }

        public bool SignUpStep2ButtonEnable
        {
            get => _signUpStep2ButtonEnable;
            set
            {
                _signUpStep2ButtonEnable = value;
                RaisePropertyChangedEvent();
            }
        }

        public Visibility VerifyPasswordError
        {
            get => _verifyPasswordError;
            set
            {
                _verifyPasswordError = value;
                RaisePropertyChangedEvent();
            }
        }

        public Visibility Step1Loading
        {
            get => _step1Loading;
            set
            {
                _step1Loading = value;
                RaisePropertyChangedEvent();
            }
        }


        public Visibility VerifyLoginPasswordError
        {
            get => _verifyLoginPasswordError;
            set
            {
                _verifyLoginPasswordError = value;
                RaisePropertyChangedEvent();
            }
        }

        public Visibility VerifyLoginError
        {
            get => _verifyLoginError;
            set
            {
                _verifyLoginError = value;
                RaisePropertyChangedEvent();
            }
        }

        public Visibility Step1Passed
        {
            get => _step1Passed;
            set
            {
                _step1Passed = value;
                RaisePropertyChangedEvent();
            }
        }

        public Visibility Step2Error
        {
            get => _step2Error;
            set
            {
                _step2Error = value;
                RaisePropertyChangedEvent();
            }
        }

        public Visibility Step2Loading
        {
            get => _step2Loading;
            set
            {
                _step2Loading = value;
                RaisePropertyChangedEvent();
            }
        }

        public Visibility Step2Passed
        {
            get => _step2Passed;
            set
            {
                _step2Passed = value;
                RaisePropertyChangedEvent();
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                RaisePropertyChangedEvent();
            }
        }

        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                RaisePropertyChangedEvent();
            }
        }

        public bool AcceptSocialMediaLogin
        {
            get => _acceptSocialMediaLogin;
            set
            {
                _acceptSocialMediaLogin = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// Looked up on every read, with no change notification of its own.
        /// </summary>
        public string Policy => Localization.LocalizationManager.Instance.GetValue("Policy");

        public string Terms => Localization.LocalizationManager.Instance.GetValue("Terms");

        public SignUpViewModel(TabControl tab, TabItem step1Tab, TabItem step2Tab)
        {
            _tab = tab;
            _step1Tab = step1Tab;
            _step2Tab = step2Tab;
        }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand; Back only closes the window
        /// whose DataContext is this instance.
        /// </summary>
        public ICommand BackCommand => new RelayCommand(_ => { Back(); });

        private void Back()
        {
            CloseWindow();
        }

        public ICommand SignUpStep1Command => new RelayCommand(async _ => { await SignUpStep1(); });

        /// <summary>
        /// Set by the view; when non-null, a LiveRegionChanged automation event is raised on it
        /// before the error is shown, so assistive tools can announce the change.
        /// </summary>
        public TextBlock VerifyPasswordErrorTextBlock { get; set; }

        public TextBlock VerifyLoginErrorTextBlock { get; set; }

        private async Task SignUpStep1()
        {
            // Clears the character error left from an earlier attempt, so it reflects only the
            // current input.
            VerifyLoginPasswordError = Visibility.Collapsed;

            // Any of these characters in the email or either password ends the step before the
            // server is called; for example, the password "ab<cd" only shows
            // VerifyLoginPasswordError. Email must be non-null here.
            var notAllowedChars = new[] {'"', '$', '%', '&', '\'', ';', '<', '>', '[', '\\', ']', '`', '{', '|', '}'};
            var containsNotAllowedChars =
                Email.IndexOfAny(notAllowedChars) != -1 ||
                SecureStringToString(Password).IndexOfAny(notAllowedChars) != -1 ||
                SecureStringToString(PasswordRepeat).IndexOfAny(notAllowedChars) != -1;

            if (containsNotAllowedChars)
            {
                VerifyLoginPasswordError = Visibility.Visible;
                return;
            }

            // Each password must pass Helpers.Password.IsValid on its own; if either fails, the
            // error is announced and shown and the step ends without a server call.
            if (!Helpers.Password.IsValid(SecureStringToString(Password)) ||
                !Helpers.Password.IsValid(SecureStringToString(PasswordRepeat)))
            {
                if (VerifyPasswordErrorTextBlock != null)
                {
                    // Reuses the element's existing automation peer or creates one, so the event
                    // can be raised even before any peer exists.
                    var peer = UIElementAutomationPeer.FromElement(VerifyPasswordErrorTextBlock) ??
                               UIElementAutomationPeer.CreatePeerForElement(VerifyPasswordErrorTextBlock);
                    peer.RaiseAutomationEvent(
                        AutomationEvents.LiveRegionChanged);
                }

                VerifyPasswordError = Visibility.Visible;
                return;
            }

            // Shows the spinner and disables the button for the whole server round trip, so the
            // step cannot be started twice at once.
            Step1Loading = Visibility.Visible;
            VerifyLoginError = Visibility.Collapsed;
            SignUpStep1ButtonEnable = false;

            // The step passes only when this result is false and Helpers.Email.IsValid accepts the
            // email; the server is asked before the format check runs.
            var isRegistered = await SignalSender.Instance.VerifyLogin(Email);

            if (Helpers.Email.IsValid(Email) && !isRegistered)
            {
                Step1Loading = Visibility.Collapsed;
                Step1Passed = Visibility.Visible;

                // A short pause, so the success mark is visible before the tab switches.
                await Task.Run(() => Task.Delay(TimeSpan.FromMilliseconds(300)));

                // Step one's tab is deselected and disabled so it cannot be reopened after
                // passing; the index, the selected item and the step-two tab flags are then all
                // set to the second tab.
                _step1Tab.IsSelected = false;
                _step1Tab.IsEnabled = false;

                SignUpStep1ButtonEnable = false;

                _tab.SelectedIndex = 1;
                _tab.SelectedItem = _step2Tab;

                _step2Tab.IsSelected = true;
                _step2Tab.IsEnabled = true;
            }
            else
            {
                // A malformed email and a result of true both land here and show the same error;
                // the button is enabled again for another try.
                if (VerifyLoginErrorTextBlock != null)
                {
                    var peer = UIElementAutomationPeer.FromElement(VerifyLoginErrorTextBlock) ??
                               UIElementAutomationPeer.CreatePeerForElement(VerifyLoginErrorTextBlock);
                    peer.RaiseAutomationEvent(
                        AutomationEvents.LiveRegionChanged);
                }

                VerifyLoginError = Visibility.Visible;
                Step1Loading = Visibility.Collapsed;
                SignUpStep1ButtonEnable = true;
            }
        }

        public ICommand SignUpStep2Command => new RelayCommand(async _ => { await SignUpStep2(); });

        /// <summary>
        /// Does no checks of its own; the values from step one plus Username and PinPassword are
        /// sent as they are.
        /// </summary>
        private async Task SignUpStep2()
        {
            Step2Loading = Visibility.Visible;
            SignUpStep2ButtonEnable = false;
            
            // Email fills both the first and the fifth argument. Convert.ToInt32 turns
            // AcceptSocialMediaLogin into 1 or 0. The remaining optional arguments get null, 0 and
            // a fixed string.
            var user = new UserRegister(
                Email,
                SecureStringToString(Password),
                Username,
                SecureStringToString(PinPassword),
                Email,
                Convert.ToInt32(AcceptSocialMediaLogin),
                null, null, null, null,
                0
                , EndPointsConfig.PartnerName);
            
            var registered = await SignalSender.Instance.RegisterUser(user);

            // On failure the error shows and the button is enabled again, and the method returns
            // without closing the window; on success only the success mark is set here.
            if (registered)
            {
                Step2Passed = Visibility.Visible;
            }
            else
            {
                Step2Error = Visibility.Visible;
                Step2Loading = Visibility.Collapsed;
                SignUpStep2ButtonEnable = true;
                return;
            }

            Step2Loading = Visibility.Collapsed;

            // Registered becomes true before the two-second pause; then this window closes and a
            // new sign-in window opens.
            Registered = true;
            await Task.Delay(TimeSpan.FromMilliseconds(2000));

            CloseWindow();

            var window = new SignInWindow();
            window.Show();
        }

        /// <summary>
        /// Copies the secure string into unmanaged memory and reads it back as a managed string.
        /// The finally block zeroes and frees the unmanaged copy even if reading throws. The
        /// returned string is an ordinary managed string.
        /// </summary>
        private string SecureStringToString(SecureString value)
        {
            var valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                if (valuePtr != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        /// <summary>
        /// Closes every open application window whose DataContext is this instance; closes none if
        /// no window is bound to it.
        /// </summary>
        private void CloseWindow()
        {
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window.DataContext == this)
                {
                    window.Close();
                }
            }
        }
    }
}
