/*
 * Social sign-in shapes. SocialMediaProvider carries a provider token, type and client id, while
 * SocialMediaUserInfo holds an access token with the user's name and email, and can be created
 * empty or filled all at once.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class SocialMediaProvider
    {
        public string provider_token { get; set; }
        public string provider_type { get; set; }
        public string provider_client_id { get; set; }
    }

    [Serializable]
    public class SocialMediaUserInfo
    {
        public string accessToken { get; set; }
        public string name { get; set; }
        public string email { get; set; }

        public SocialMediaUserInfo() { }
        public SocialMediaUserInfo(string accessToken, string name, string email)
        {
            this.accessToken = accessToken;
            this.name = name;
            this.email = email;
        }
    }
}
