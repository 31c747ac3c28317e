// Stand-in for the Titanium.Web.Proxy package (not served here): the event arguments NetworkFilter's handlers
// take, and the async event delegate. Written from NetworkFilter's callers.
using System;
using System.Net;
using System.Net.Security;
using System.Threading.Tasks;
using Titanium.Web.Proxy.Http;
using Titanium.Web.Proxy.StreamExtended.Network;

namespace Titanium.Web.Proxy.EventArguments
{
    public delegate Task AsyncEventHandler<in TEventArgs>(object sender, TEventArgs e);

    internal static class AsyncEvents
    {
        /// <summary>Runs the handlers one after another, awaiting each.</summary>
        internal static async Task RaiseAsync<T>(AsyncEventHandler<T> handlers, object sender, T e)
        {
            if (handlers == null) return;
            foreach (AsyncEventHandler<T> handler in handlers.GetInvocationList())
                await handler(sender, e);
        }
    }

    public abstract class ProxyEventArgsBase : EventArgs
    {
        public object ClientUserData { get; set; }
    }

    public abstract class SessionEventArgsBase : ProxyEventArgsBase
    {
        public HttpWebClient HttpClient { get; }
        /// <summary>The proxy's own address that the client connected to.</summary>
        public IPEndPoint ClientLocalEndPoint { get; }

        protected SessionEventArgsBase(HttpWebClient httpClient, IPEndPoint clientLocalEndPoint)
        {
            HttpClient = httpClient;
            ClientLocalEndPoint = clientLocalEndPoint;
        }
    }

    public class SessionEventArgs : SessionEventArgsBase
    {
        internal string OkHtml;

        public SessionEventArgs(HttpWebClient httpClient, IPEndPoint clientLocalEndPoint) : base(httpClient, clientLocalEndPoint) { }

        /// <summary>Only plain HTTP reaches these events (tunnels are not decrypted).</summary>
        public bool IsHttps => false;
        public WebSocketDecoder WebSocketDecoderReceive { get; } = new WebSocketDecoder();

        public event EventHandler<DataEventArgs> DataSent;
        public event EventHandler<DataEventArgs> DataReceived;

        internal void OnDataSent(byte[] buffer, int offset, int count) => DataSent?.Invoke(this, new DataEventArgs(buffer, offset, count));
        internal void OnDataReceived(byte[] buffer, int offset, int count) => DataReceived?.Invoke(this, new DataEventArgs(buffer, offset, count));

        /// <summary>Answers the request with this page (200, text/html) instead of sending it to the origin.</summary>
        public void Ok(string html) => OkHtml = html;
    }

    public class TunnelConnectSessionEventArgs : SessionEventArgsBase
    {
        public TunnelConnectSessionEventArgs(HttpWebClient httpClient, IPEndPoint clientLocalEndPoint) : base(httpClient, clientLocalEndPoint) { }

        public bool DecryptSsl { get; set; }
    }

    public class CertificateValidationEventArgs : ProxyEventArgsBase
    {
        public SslPolicyErrors SslPolicyErrors { get; set; }
        public bool IsValid { get; set; }
    }

    public class CertificateSelectionEventArgs : ProxyEventArgsBase { }
}

namespace Titanium.Web.Proxy.StreamExtended.Network
{
    public class DataEventArgs : EventArgs
    {
        public byte[] Buffer { get; }
        public int Offset { get; }
        public int Count { get; }

        public DataEventArgs(byte[] buffer, int offset, int count)
        {
            Buffer = buffer;
            Offset = offset;
            Count = count;
        }
    }
}

namespace Titanium.Web.Proxy.Exceptions
{
    public class ProxyHttpException : Exception
    {
        public ProxyHttpException(string message) : base(message) { }
    }
}
