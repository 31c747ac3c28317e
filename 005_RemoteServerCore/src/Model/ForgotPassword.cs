/*
 * Request body for a forgotten password, holding only the method string the caller passes in.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class ForgotPassword
    {
        public string method { get; set; }

        public ForgotPassword(string method)
        {
            this.method = method;
        }
    }
}
