/*
 * Request body carrying only a refresh token, under the same refresh_token key that TokenJWT uses.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class RefreshJWT
    {
        public string refresh_token { get; set; }

        public RefreshJWT(string refreshToken)
        {
            refresh_token = refreshToken;
        }
    }
}
