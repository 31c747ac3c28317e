/*
 * Holds the token pair returned at sign-in, along with a sub-user flag and an owner id. Its
 * refresh_token key matches the single field that RefreshJWT sends, and SchoolKid embeds a
 * separate instance.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class TokenJWT
    {
        public string token { get; set; }
        public string refresh_token { get; set; }
        public bool is_subuser { get; set; }
        public string owner_id { get; set; }

        public TokenJWT(string token, string refreshToken, bool isSubUser, string ownerId)
        {
            this.token = token;
            refresh_token = refreshToken;
            is_subuser = isSubUser;
            owner_id = ownerId;
        }
    }
}
