/*
 * A social sign-in: gets the provider's access token with the user's name and e-mail. Never
 * null; an empty result (no access token) means the user cancelled or the sign-in failed.
 */
using System.Threading.Tasks;
using ParentalControl.Views;
using RemoteServer.Core.Model;

namespace ParentalControl.Helpers.SocialMedia
{
    public interface ISocialMediaHelper
    {
        Task<SocialMediaUserInfo> GetAccessToken(SignInWindow signInWindow);
    }
}
