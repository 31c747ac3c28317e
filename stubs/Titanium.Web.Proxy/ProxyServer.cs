// Stand-in for the Titanium.Web.Proxy package (not served here): the members NetworkFilter's Proxy, CatClient
// and ProxyEventArgsBaseExtensions call, written from those callers. A small explicit HTTP proxy: a plain HTTP
// request raises BeforeRequest (a handler may answer it with Ok(html)), else it goes to the origin and the answer
// is relayed (BeforeResponse, AfterResponse); CONNECT raises the endpoint's tunnel events, then bytes are tunnelled
// both ways. Nothing is decrypted, so no root certificate is made and the certificate events are never raised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Titanium.Web.Proxy.EventArguments;
using Titanium.Web.Proxy.Exceptions;
using Titanium.Web.Proxy.Http;
using Titanium.Web.Proxy.Models;

namespace Titanium.Web.Proxy
{
    public class ProxyServer : IDisposable
    {
        private readonly List<ExplicitProxyEndPoint> _endPoints = new List<ExplicitProxyEndPoint>();
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly Dictionary<string, string> _systemProxies = new Dictionary<string, string>();

        // The root certificate's names and trust flags: unused, as the stand-in never decrypts.
        public ProxyServer(string rootCertificateName, string rootCertificateIssuerName, bool userTrustRootCertificate,
            bool machineTrustRootCertificate, bool trustRootCertificateAsAdmin) { }

        public Action<Exception> ExceptionFunc { get; set; }
        // Kept but unused: the stand-in connects straight to the origin, one request per connection, unpooled.
        public bool ReuseSocket { get; set; }
        public int TcpTimeWaitSeconds { get; set; }
        public int ConnectionTimeOutSeconds { get; set; }
        public bool EnableConnectionPool { get; set; }
        public bool ForwardToUpstreamGateway { get; set; }

        public event AsyncEventHandler<SessionEventArgs> BeforeRequest;
        public event AsyncEventHandler<SessionEventArgs> BeforeResponse;
        public event AsyncEventHandler<SessionEventArgs> AfterResponse;
        public event AsyncEventHandler<CertificateValidationEventArgs> ServerCertificateValidationCallback;
        public event AsyncEventHandler<CertificateSelectionEventArgs> ClientCertificateSelectionCallback;

        public void AddEndPoint(ExplicitProxyEndPoint endPoint) => _endPoints.Add(endPoint);

        /// <summary>Listens on every endpoint added (the system proxy is set by SetAsSystemHttp(s)Proxy).</summary>
        public void Start(bool changeSystemProxySettings)
        {
            foreach (var endPoint in _endPoints)
            {
                var listener = new TcpListener(endPoint.IpAddress, endPoint.Port);
                // Elsewhere than on Windows, the port would stay taken while the last run's connections are in TIME_WAIT.
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, Environment.OSVersion.Platform != PlatformID.Win32NT);
                listener.Start();
                _listeners.Add(listener);
                Task.Run(() => AcceptAsync(listener, endPoint));
            }
        }

        public void Stop()
        {
            _listeners.ForEach(l => l.Stop());
            _listeners.Clear();
        }

        public void Dispose() => Stop();

        public void SetAsSystemHttpProxy(ExplicitProxyEndPoint endPoint) => SetSystemProxy("http", endPoint);
        public void SetAsSystemHttpsProxy(ExplicitProxyEndPoint endPoint) => SetSystemProxy("https", endPoint);
        public void DisableSystemHttpProxy() => SetSystemProxy("http", null);
        public void DisableSystemHttpsProxy() => SetSystemProxy("https", null);

        // The current user's Internet Settings, which Windows programs read; other systems have no such setting.
        private void SetSystemProxy(string protocol, ExplicitProxyEndPoint endPoint)
        {
            if (endPoint == null) _systemProxies.Remove(protocol);
            else _systemProxies[protocol] = $"{endPoint.IpAddress}:{endPoint.Port}";
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings"))
            {
                key.SetValue("ProxyServer", string.Join(";", _systemProxies.Select(p => p.Key + "=" + p.Value)));
                key.SetValue("ProxyEnable", _systemProxies.Count > 0 ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        private async Task AcceptAsync(TcpListener listener, ExplicitProxyEndPoint endPoint)
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; } // stopped
                var _ = Task.Run(() => HandleClientAsync(client, endPoint));
            }
        }

        private async Task HandleClientAsync(TcpClient client, ExplicitProxyEndPoint endPoint)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var head = await ReadHeadAsync(stream);
                    if (head == null) return;
                    var request = new Request(head);
                    var httpClient = new HttpWebClient(request);
                    var local = (IPEndPoint)client.Client.LocalEndPoint;
                    if (request.Method == "CONNECT")
                        await TunnelAsync(stream, new TunnelConnectSessionEventArgs(httpClient, local), endPoint);
                    else
                        await ForwardAsync(stream, new SessionEventArgs(httpClient, local));
                }
                catch (Exception e)
                {
                    ExceptionFunc?.Invoke(e);
                }
            }
        }

        private async Task TunnelAsync(NetworkStream stream, TunnelConnectSessionEventArgs args, ExplicitProxyEndPoint endPoint)
        {
            await endPoint.OnBeforeTunnelConnectRequest(args);
            var uri = args.HttpClient.Request.RequestUri;
            using (var server = Connect(args.HttpClient, uri.Host, uri.Port))
            {
                var serverStream = server.GetStream();
                await WriteAsync(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                var first = new byte[8192];
                var read = await stream.ReadAsync(first, 0, first.Length);
                if (read == 0) return;
                var start = Encoding.ASCII.GetString(first, 0, read);
                args.HttpClient.ConnectRequest = new ConnectRequest(first[0] == 0x16 ? TunnelType.Https
                    : start.IndexOf("upgrade: websocket", StringComparison.OrdinalIgnoreCase) >= 0 ? TunnelType.Websocket : TunnelType.Unknown);
                await endPoint.OnBeforeTunnelConnectResponse(args);
                await serverStream.WriteAsync(first, 0, read);
                await Task.WhenAny(stream.CopyToAsync(serverStream), serverStream.CopyToAsync(stream));
            }
        }

        private async Task ForwardAsync(NetworkStream stream, SessionEventArgs args)
        {
            var request = args.HttpClient.Request;
            if (request.ContentLength > 0)
            {
                request.Body = new byte[request.ContentLength];
                for (var n = 0; n < request.Body.Length;)
                    n += await stream.ReadAsync(request.Body, n, request.Body.Length - n);
            }
            await AsyncEvents.RaiseAsync(BeforeRequest, this, args);
            if (args.OkHtml != null)
            {
                var html = Encoding.UTF8.GetBytes(args.OkHtml);
                await WriteAsync(stream, $"HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {html.Length}\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(html, 0, html.Length);
                return;
            }

            var uri = request.RequestUri;
            using (var server = Connect(args.HttpClient, uri.Host, uri.Port))
            {
                var serverStream = server.GetStream();
                await WriteAsync(serverStream, $"{request.Method} {uri.PathAndQuery} {request.HttpVersion}\r\n"
                    + request.Headers.Without("Connection", "Proxy-Connection") + "Connection: close\r\n\r\n");
                if (request.Body != null)
                {
                    await serverStream.WriteAsync(request.Body, 0, request.Body.Length);
                    args.OnDataSent(request.Body, 0, request.Body.Length);
                }

                var head = await ReadHeadAsync(serverStream) ?? throw new ProxyHttpException("No answer from " + uri);
                var response = args.HttpClient.Response = new Response(head, request.Method);
                await AsyncEvents.RaiseAsync(BeforeResponse, this, args);
                await WriteAsync(stream, head.Substring(0, head.IndexOf("\r\n") + 2)
                    + response.Headers.Without("Connection") + "Connection: close\r\n\r\n");
                var buffer = new byte[8192];
                int read;
                while ((read = await serverStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read);
                    args.OnDataReceived(buffer, 0, read);
                }
            }
            await AsyncEvents.RaiseAsync(AfterResponse, this, args);
        }

        private static TcpClient Connect(HttpWebClient httpClient, string host, int port)
        {
            var server = httpClient.UpStreamEndPoint != null ? new TcpClient(httpClient.UpStreamEndPoint) : new TcpClient();
            server.Connect(host, port);
            return server;
        }

        private static Task WriteAsync(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }

        /// <summary>The start line and headers up to the blank line, or null if the peer closed first.</summary>
        private static async Task<string> ReadHeadAsync(Stream stream)
        {
            var head = new StringBuilder();
            var one = new byte[1];
            while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
            {
                if (await stream.ReadAsync(one, 0, 1) == 0) return null;
                head.Append((char)one[0]);
            }
            return head.ToString(0, head.Length - 4);
        }
    }
}
