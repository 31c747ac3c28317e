/*
 * Google sign-in: Google's OAuth flow for installed apps (the browser opens Google's consent page
 * and the answer comes back to a loopback address), asking for the e-mail and profile; the first
 * name and e-mail are read from the ID token. Tokens are not stored, so each sign-in asks again.
 * Any failure or cancel gives an empty result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using Logger;
using ParentalControl.Views;
using RemoteServer.Core.Model;

namespace ParentalControl.Helpers.SocialMedia
{
    public class GoogleHelper : ISocialMediaHelper
    {
        private const string ClientId = "YOUR_GOOGLE_CLIENT_ID";
        private const string ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET";

        public async Task<SocialMediaUserInfo> GetAccessToken(SignInWindow signInWindow)
        {
            try
            {
                var credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets { ClientId = ClientId, ClientSecret = ClientSecret },
                    new[] { "openid", "email", "profile" }, "user", CancellationToken.None, new NullDataStore());
                var payload = await GoogleJsonWebSignature.ValidateAsync(credential.Token.IdToken);
                signInWindow.Activate();
                return new SocialMediaUserInfo(credential.Token.AccessToken, payload.GivenName, payload.Email);
            }
            catch (Exception e)
            {
                Log.Instance.Debug(e.Message);
                return new SocialMediaUserInfo();
            }
        }
    }
}
