/*
 * Sign-in credentials with capitalized property names, so they serialize as Username and Password,
 * unlike the lowercase keys of LoginJWT.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class SignInUser
    {
        public string Username { get; set; }
        public string Password { get; set; }

        public SignInUser(string username, string password)
        {
            Username = username;
            Password = password;
        }
    }
}
