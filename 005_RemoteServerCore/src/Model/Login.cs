/*
 * Wraps a single login value so that it serializes as an object with one login key.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class Login
    {
        public string login { get; set; }

        public Login(string login)
        {
            this.login = login;
        }
    }
}
