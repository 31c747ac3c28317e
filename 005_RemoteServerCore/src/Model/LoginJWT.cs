/*
 * Username and password pair that serializes to the lowercase keys username and password, unlike
 * the capitalized keys of SignInUser.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class LoginJWT
    {
        public string username { get; set; }
        public string password { get; set; }

        public LoginJWT(string username, string password)
        {
            this.username = username;
            this.password = password;
        }
    }
}
