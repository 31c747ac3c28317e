/*
 * Facebook sign-in: FacebookWindow, shown as a dialog over the sign-in window, runs the token
 * flow; its UserInfo is the result when it closes with true.
 */
using System.Threading.Tasks;
using ParentalControl.Views;
using ParentalControl.Views.SocialMedia;
using RemoteServer.Core.Model;

namespace ParentalControl.Helpers.SocialMedia
{
    public class FacebookHelper : ISocialMediaHelper
    {
        public Task<SocialMediaUserInfo> GetAccessToken(SignInWindow signInWindow)
        {
            var facebookWindow = new FacebookWindow { Owner = signInWindow };
            return Task.FromResult(facebookWindow.ShowDialog() == true ? facebookWindow.UserInfo : new SocialMediaUserInfo());
        }
    }
}
