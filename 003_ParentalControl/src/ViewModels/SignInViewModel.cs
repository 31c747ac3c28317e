/*
 * Runs the sign-in window. It supports email and password sign-in, Facebook or Google sign-in with
 * registration on first use, a language picker that saves its choice, and moves to the sign-up and
 * password-reset windows. Sign-in and social sign-in end the same way on success: settings are
 * refreshed, after a short pause MainWindow is opened, and every window bound to this view model
 * is closed. Each flow sets NotLoading, Loading and LoginError itself. The constructor closes at
 * once if a user is already stored.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using BackgroundService;
using Logger;
using Newtonsoft.Json;
using RemoteServer.Core;
using RemoteServer.Core.Model;
using ParentalControl.Command;
using ParentalControl.Helpers;
using ParentalControl.Helpers.SocialMedia;
using ParentalControl.Localization;
using ParentalControl.Views;
using ParentalControl.Views.Base;
using Repository.Model;

namespace ParentalControl.ViewModels
{
    public class SignInViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigned only after the logged-in check, so it stays null when the constructor closes
        /// early.
        /// </summary>
        private readonly SignInWindow _signInWindow;
        private ObservableCollection<LanguageItem> _languageItems = new ObservableCollection<LanguageItem>();
        /// <summary>
        /// Placeholder item so the picker binding has an object before LoadLanguages runs.
        /// </summary>
        private LanguageItem _selectedLanguageItem = new LanguageItem();
        private bool _isLogged;
        private string _username;
        private Visibility _loginError = Visibility.Hidden;
        private bool _notLoading;
        private Visibility _loading = Visibility.Hidden;
        private Visibility _showMessageOnlyLoginPassword = Visibility.Collapsed;
        public ObservableCollection<LanguageItem> LanguageItems
        {
            get { return _languageItems; }
            set
            {
                _languageItems = value;
                RaisePropertyChangedEvent("LanguageItems");
            }
        }

        public LanguageItem SelectedLanguageItem
        {
            get { return _selectedLanguageItem; }
            set
            {
                // Every assignment saves the choice, adding a language record if none exists and
                // updating it otherwise; LoadLanguages also goes through here, so startup writes
                // the stored value back.
                var language = SignalSender.Instance.GetLang();
                if (language == null)
                {
                    SignalSender.Instance.AddLang(value.Culture);
                }
                else
                {
                    language.SelectedLanguage = value.Culture;
                    SignalSender.Instance.UpdateLang(language);
                }

                LocalizationManager.Instance.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo(value.Culture);
                _selectedLanguageItem = value;
                RaisePropertyChangedEvent("SelectedLanguageItem");
            }
        }

        public bool IsLogged
        {
            get { return _isLogged; }
            private set
            {
                _isLogged = value;
                RaisePropertyChangedEvent("IsLogged");
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                RaisePropertyChangedEvent("Username");
            }
        }

        public Visibility LoginError
        {
            get { return _loginError; }
            set
            {
                _loginError = value;
                RaisePropertyChangedEvent("LoginError");
            }
        }

        public bool NotLoading
        {
            // The getter returns the opposite of the stored field; the flows set it from
            // Inverter.Invert results.
            get { return !_notLoading; }
            set
            {
                _notLoading = value;
                RaisePropertyChangedEvent("NotLoading");
            }
        }

        public Visibility Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                RaisePropertyChangedEvent("Loading");
            }
        }
        /// <summary>
        /// Set by the view; after a failed password sign-in it is announced as a live region.
        /// </summary>
        public TextBlock LoginTextBlock { get; set; }

        public ICommand SignInCommand
        {
            get { return new RelayCommand(Execute, null); }
        }

        private async void Execute(object o)
        {
            await SignIn(o);
        }

        public Visibility ShowMessageOnlyLoginPassword
        {
            get { return _showMessageOnlyLoginPassword; }
            set
            {
                _showMessageOnlyLoginPassword = value;
                RaisePropertyChangedEvent("ShowMessageOnlyLoginPassword");
            }
        }

        public ICommand GoSignUpCommand
        {
            get { return new RelayCommand(_ => { SignUp(); }, null); }
        }

        public ICommand GoPasswordResetCommand
        {
            get { return new RelayCommand(_ => { GoPasswordReset(); }, null); }
        }

        public ICommand SignInFacebookCommand
        {
            get { return new RelayCommand(ActionFacebook, null); }
        }

        private async void ActionFacebook(object o)
        {
            await SignInFacebook(o);
        }

        public ICommand SignInGoogleCommand
        {
            get { return new RelayCommand(ActionGoogle, null); }
        }

        private async void ActionGoogle(object o)
        {
            await SignInGoogle(o);
        }

        public SignInViewModel(SignInWindow signInWindow)
        {
            // With a stored user the window closes and neither the languages nor `_signInWindow`
            // are set.
            if (IsUserLogged())
            {
                CloseWindow();
                return;
            }
            LoadLanguages();
            _signInWindow = signInWindow;
        }

        private void LoadLanguages()
        {
            // Changes the process-wide current directory so that the flag paths below point into
            // the application folder.
            System.Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            LanguageItems.Add(new LanguageItem(System.Environment.CurrentDirectory + @"\Assets\Lang\GB.png", "EN", "en"));
            LanguageItems.Add(new LanguageItem(System.Environment.CurrentDirectory + @"\Assets\Lang\PL.png", "PL", "pl-PL"));
            var language = SignalSender.Instance.GetLang();
            // With no stored language the default item and current culture are kept.
            if(language == null) return;
            LocalizationManager.Instance.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo(language.SelectedLanguage);
            SelectedLanguageItem = LanguageItems.FirstOrDefault(l => l.Culture == language.SelectedLanguage);
        }

        private bool IsUserLogged()
        {
            // A stored user for the current school mode counts as logged in.
            var user = SignalSender.Instance.GetUser(RemoteServer.Core.RemoteState.IsAtSchool);
            IsLogged = user != null;
            return IsLogged;
        }

        public async Task SignInFacebook(object obj)
        {
            await SocialMediaLogin(new FacebookHelper(), _signInWindow, "facebook");
        }

        public async Task SignInGoogle(object obj)
        {
            await SocialMediaLogin(new GoogleHelper(), _signInWindow, "google");
        }

        /// <summary>
        /// Gets a token from the provider, then asks the backend to sign in with it. An empty
        /// backend token means the account can only use a password. Any other failure leads to
        /// registration and one more sign-in attempt.
        /// </summary>
        private async Task SocialMediaLogin(ISocialMediaHelper socialMediaHelper, SignInWindow signInWindow, string socialMediaType)
        {
            NotLoading = Inverter.Invert(false);
            Loading = Visibility.Visible;
            ShowMessageOnlyLoginPassword = Visibility.Collapsed;
            var userInfo = await SocialMediaToken(signInWindow, socialMediaHelper);
            // No provider token: the flow ends with the generic login error.
            if (userInfo == null)
            {
                NotLoading = Inverter.Invert(true);
                Loading = Visibility.Collapsed;
                LoginError = Visibility.Visible;
                return;
            }
            var response = await IsSocialMediaLogged(userInfo.accessToken, socialMediaType);
            bool isAuthenticate = false;
            if (userInfo.accessToken != null)
            {
                isAuthenticate = response != null && !string.IsNullOrEmpty(response.token);
            }
            // An empty token, as opposed to a null response or null token, means the account
            // exists but only accepts a password, so a dedicated message replaces the error.
            if (!isAuthenticate && response != null && response.token == string.Empty)
            {
                ShowMessageOnlyLoginPassword = Visibility.Visible;
                NotLoading = Inverter.Invert(true);
                Loading = Visibility.Collapsed;
                LoginError = Visibility.Hidden;
                return;
            }
            if (isAuthenticate)
            {
                CloseAndLogIn();
            }
            else
            {
                // Registration runs only if the email, name and PIN dialog all succeed.
                var isSuccessRegister = await RegisterSocialMedia(userInfo.email, userInfo.name, socialMediaType);
                // The sign-in is retried even when registration fails, but its result counts only
                // after a successful registration.
                response = await IsSocialMediaLogged(userInfo.accessToken, socialMediaType);
                if (isSuccessRegister)
                {
                    isAuthenticate = response != null && !string.IsNullOrEmpty(response.token);
                }
                if (isAuthenticate)
                {
                    CloseAndLogIn();
                }
                else
                {
                    NotLoading = Inverter.Invert(true);
                    Loading = Visibility.Collapsed;
                    LoginError = Visibility.Visible;
                }
            }
        }

        private async Task<SocialMediaUserInfo> SocialMediaToken(SignInWindow signInWindow, ISocialMediaHelper socialMediaHelper)
        {
            var resultHelper = await socialMediaHelper.GetAccessToken(signInWindow);
            // A result without a token becomes null, which SocialMediaLogin treats as a failed
            // login.
            return resultHelper.accessToken != null ? resultHelper : null;
        }

        private async Task<TokenJWT> IsSocialMediaLogged(string accessToken, string socialMediaType)
        {
            // A missing token or provider returns null, which is read as not authenticated.
            if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(socialMediaType))
            {
                return null;
            }

            return await SignalSender.Instance.SocialMediaAuth(new SocialMediaProvider
            {
                provider_type = socialMediaType, 
                provider_client_id = string.Empty, 
                provider_token = accessToken
            });
        }

        /// <summary>
        /// Same success tail as SignIn; because it is async void, SocialMediaLogin returns without
        /// waiting for the main window to open.
        /// </summary>
        private async void CloseAndLogIn()
        {
            Loading = Visibility.Collapsed;
            LoginError = Visibility.Hidden;
            IsLogged = true;
            await SignalSender.Instance.InitOrRefreshCatSettings();
            // Await unwraps the inner delay, so the main window opens about 300 ms after the
            // settings refresh.
            await Task.Run(() => Task.Delay(TimeSpan.FromMilliseconds(300)));
            var mainWindow = new MainWindow(string.Empty);
            mainWindow.Show();
            CloseWindow();
        }

        private async Task<bool> RegisterSocialMedia(string email, string firstName, string socialMediaType)
        {
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(firstName) || string.IsNullOrEmpty(socialMediaType))
            {
                return false;
            }
            var pin = GenerateRandomPin();
            // The short-circuit means RegisterUser runs only when the PIN dialog returns true;
            // Convert.ToInt32(true) passes 1.
            return _signInWindow.ShowPinDialog(pin, socialMediaType) && await SignalSender.Instance.RegisterUser(
                       new UserRegister(email, string.Empty, firstName, pin,
                           email, Convert.ToInt32(true), null, null, null, null, 0, EndPointsConfig.PartnerName));
        }

        private string GenerateRandomPin()
        {
            using (var random = RandomNumberGenerator.Create())
            {
                var bytes = new byte[4];
                random.GetBytes(bytes);
                // Four random bytes read as an unsigned int, reduced mod 1,000,000 and zero-padded
                // to six digits; e.g. 1,000,042 gives "000042".
                return (BitConverter.ToUInt32(bytes, 0) % 1000000).ToString("D6");
            }
        }

        public async Task SignIn(object obj)
        {
            NotLoading = Inverter.Invert(false);
            Loading = Visibility.Visible;
            // A failed check only adds a 5-second wait; authentication is still attempted
            // afterward.
            if (!CheckInternetConnection())
            {
                await Task.Delay(TimeSpan.FromSeconds(5));
            }
            // The password comes from the PasswordBox passed as the parameter; any other object
            // sends a null password.
            var pbPassword = obj as PasswordBox;
            if (!await SignalSender.Instance.Authenticate(new SignInUser(_username, pbPassword?.Password)))
            {
                NotLoading = Inverter.Invert(true);
                Loading = Visibility.Collapsed;
                LoginError = Visibility.Visible;
                // Raises LiveRegionChanged on the error text so screen readers announce the
                // failure.
                if (LoginTextBlock != null)
                {
                    var peer = UIElementAutomationPeer.FromElement(LoginTextBlock) ?? UIElementAutomationPeer.CreatePeerForElement(LoginTextBlock);
                    peer.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
                }
                return;
            }
            Loading = Visibility.Collapsed;
            LoginError = Visibility.Hidden;
            IsLogged = true;
            await SignalSender.Instance.InitOrRefreshCatSettings();
            await Task.Run(() => Task.Delay(TimeSpan.FromMilliseconds(300)));
            var mainWindow = new MainWindow(string.Empty);
            mainWindow.Show();
            CloseWindow();
        }

        private bool CheckInternetConnection()
        {
            try
            {
                // The download is synchronous and blocks the calling thread; any exception is
                // logged and reported as no connection.
                using (var client = new WebClient())
                {
                    client.DownloadString("http://www.microsoft.com");
                }
            }
            catch (Exception e)
            {
                Log.Instance.Debug(e.Message);
                return false;
            }
            return true;
        }

        public void SignUp()
        {
            // The sign-in window is closed before the sign-up window opens.
            CloseWindow();
            var signUpWindow = new SignUpWindow();
            signUpWindow.Show();
        }

        public void GoPasswordReset()
        {
            CloseWindow();
            var forgotPasswordWindow = new ForgotPasswordWindow();
            forgotPasswordWindow.Show();
        }

        private void CloseWindow()
        {
            // Closes every open window whose DataContext is this exact instance, by reference, not
            // only `_signInWindow`.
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
