/*
 * Runs a Facebook OAuth token sign-in inside an embedded browser. On load it expires the c_user
 * cookie and opens the login dialog, then checks every completed navigation for an access token in
 * the URL fragment. With a token it reads the first name and e-mail from the Graph API, exposes
 * them as UserInfo and closes with DialogResult true; any failure closes with false. Navigation to
 * the account-creation page is cancelled with a message, and a message hook closes the window on
 * one window message.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Navigation;
using Newtonsoft.Json.Linq;
using RemoteServer.Core.Model;
using Logger;

namespace ParentalControl.Views.SocialMedia
{
    public partial class FacebookWindow
    {
        private const string AppId = "YOUR_FACEBOOK_APP_ID";
        private string _accessToken;
        /// <summary>
        /// Assigned only on the success path, so callers should read it only after ShowDialog
        /// returned true.
        /// </summary>
        public SocialMediaUserInfo UserInfo { get; private set; }

        public FacebookWindow()
        {                         
            InitializeComponent();

            // The hook is attached, the cookie expired and the dialog opened only after the window
            // has loaded.
            Loaded += (sender, e) =>
            {
                webBrowser.MessageHook += webBrowser_MessageHook;
                DeleteFacebookCookie();
                var url =
                    $"https://www.facebook.com/dialog/oauth?client_id={AppId}&scope=email&display=popup&redirect_uri=https://parent-portal.example/connect/facebook/check&response_type=token";
                webBrowser.Navigate(url);
            };
        }

        /// <summary>
        /// Example: fragment "#access_token=abc&amp;expires_in=5" becomes
        /// "?access_token=abc&amp;expires_in=5", which ParseQueryString reads as access_token
        /// "abc". The DialogResult check skips a second token navigation once a result is set.
        /// Exceptions are logged and fall through to DialogResult false.
        /// </summary>
        private async void webBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            var fragment = e.Uri.Fragment;
            if (fragment.Contains("access_token") && fragment.Contains("#"))
            {
                try
                {
                    if (!DialogResult.GetValueOrDefault())
                    {                   
                        fragment = new Regex("#").Replace(fragment, "?", 1);
                        _accessToken = HttpUtility.ParseQueryString(fragment).Get("access_token");
                        UserInfo = await GetUserInfo(_accessToken);
                        DialogResult = true;
                        Close();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Debug(ex.Message);
                }
                DialogResult = false;
                Close();
            }
        }

        /// <summary>
        /// The "?." reads yield null for fields missing from the response, such as an e-mail the
        /// user did not share.
        /// </summary>
        private async Task<SocialMediaUserInfo> GetUserInfo(string accessToken)
        {
            var url = $"https://graph.facebook.com/me?fields=id,first_name,email&access_token={accessToken}";
            var httpClient = new HttpClient();
            var message = await httpClient.GetAsync(url);
            var response = await message.Content.ReadAsStringAsync();
            var firstname = JObject.Parse(response)["first_name"]?.ToString();
            var email = JObject.Parse(response)["email"]?.ToString();

            return new SocialMediaUserInfo(accessToken, firstname, email);
        }

        /// <summary>
        /// Sets c_user to an empty value with an expiry one day in the past, written in the RFC
        /// 1123 "R" format, so the cookie is expired.
        /// </summary>
        private void DeleteFacebookCookie()
        {
            const string facebookCookie = "c_user=; expires={0:R}; path=/; domain=.facebook.com";
            var cookieString = string.Format(facebookCookie, DateTime.UtcNow.AddDays(-1).ToString("R"));
            System.Windows.Application.SetCookie(new Uri("https://www.facebook.com"), cookieString);
        }
        /// <summary>
        /// Cancels navigation to the path "/r.php" and tells the user to create the account on the
        /// website instead.
        /// </summary>
        private void webBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri.LocalPath == "/r.php")
            {
                MessageBox.Show("To create a new account go to www.facebook.com",
                    "Could Not Create Account",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returning zero and leaving handled false lets the browser process every message as
        /// usual; the hook only adds a Close on message 0x0082.
        /// </summary>
        private IntPtr webBrowser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x0082)
            {
                Close();
            }
            return IntPtr.Zero;
        }
    }
}
