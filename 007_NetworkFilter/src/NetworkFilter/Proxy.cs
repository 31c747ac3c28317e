using Logger;
using Microsoft.Win32;
using Repository;
using Repository.Model;
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Titanium.Web.Proxy;
using Titanium.Web.Proxy.EventArguments;
using Titanium.Web.Proxy.Exceptions;
using Titanium.Web.Proxy.Http;
using Titanium.Web.Proxy.Models;
using Titanium.Web.Proxy.StreamExtended.Network;

namespace NetworkFilter
{
    public class Proxy : IDisposable
    {
        private readonly ProxyServer _proxyServer;
        private ExplicitProxyEndPoint _explicitEndPoint;
        private static readonly global::Logger.Log Logger = global::Logger.Log.Instance;
        private readonly CatClient _catClient;
        private readonly Timer _timer;

        private readonly CancellationTokenSource _cancellationTokenSource =
            new CancellationTokenSource();

        private CancellationToken CancellationToken
        {
            get => _cancellationTokenSource.Token;
        }

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer,
                    int lpdwBufferLength);

        public const int INTERNET_OPTION_REFRESH = 37;
        public const int INTERNET_OPTION_SETTINGS_CHANGED = 39;

        private static void RefreshBrowserSettings() {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
        }

        private static readonly string ProxyOverrideValue = string.Join(";", Hosts.GetAllowedHosts().ToArray());

        public static Proxy Instance { get; } = new Proxy();
        private Proxy()
        {
            _catClient = CatClient.Instance;
            _proxyServer = new ProxyServer(
                "OBDEREX CA",
                "CA",
                true,
                true,
                true
            )
            {
                ExceptionFunc = exception =>
                {
                    if (exception is ProxyHttpException e)
                    {
                        Logger.Fatal(e.StackTrace);
                    }

                    Logger.Fatal(exception.StackTrace);
                },
                TcpTimeWaitSeconds = 10,
                ConnectionTimeOutSeconds = 15,
                ReuseSocket = false,
                EnableConnectionPool = false,
                ForwardToUpstreamGateway = true,
            };

            var dueTime = TimeSpan.FromSeconds(5);
            var interval = TimeSpan.FromSeconds(5);
            _timer = new Timer(e => { SetAndEnableSystemProxy(); }, null, dueTime, interval);
        }

        public void StartProxy()
        {
            _proxyServer.BeforeRequest += OnRequest;
            _proxyServer.BeforeResponse += OnResponse;
            _proxyServer.AfterResponse += OnAfterResponse;
            _proxyServer.ServerCertificateValidationCallback += OnCertificateValidation;
            _proxyServer.ClientCertificateSelectionCallback += OnCertificateSelection;
            _explicitEndPoint = new ExplicitProxyEndPoint(IPAddress.Loopback, 8087, true);
            _explicitEndPoint.BeforeTunnelConnectRequest += OnBeforeTunnelConnectRequest;
            _explicitEndPoint.BeforeTunnelConnectResponse += OnBeforeTunnelConnectResponse;
            _proxyServer.AddEndPoint(_explicitEndPoint);
            _proxyServer.Start(true);
            _proxyServer.SetAsSystemHttpProxy(_explicitEndPoint);
            _proxyServer.SetAsSystemHttpsProxy(_explicitEndPoint);
        }

        public async Task Init()
        {
            ExcludeDomainsFromProxy();
            await _catClient.InitOrRefreshSettings();
        }

        private static void ExcludeDomainsFromProxy()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var sid = Repository.AppContext.Instance.FirstOrDefault<CurrentUser>(Repository.AppContext.CurrentSid).Sid;

            var regName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";
            var users = Registry.Users;
            var key = users.OpenSubKey($"{sid}\\{regName}", true) ??
                      users.CreateSubKey(regName);
            var newProxyOverrideValue = string.Join(";", Hosts.GetAllowedHosts().ToArray());
            key?.SetValue("ProxyOverride", newProxyOverrideValue, RegistryValueKind.String);
        }

        private static void SetAndEnableSystemProxy()
        {
            try
            {
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                var sid = Repository.AppContext.Instance.FirstOrDefault<CurrentUser>(Repository.AppContext.CurrentSid)?.Sid;
                if(string.IsNullOrEmpty(sid))
                {
                    return;
                }
                ProxySettingsPerUser(true);
                var regName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";
                var users = Registry.Users;
                var key = users.OpenSubKey($"{sid}\\{regName}", true) ??
                          users.CreateSubKey(regName);

                var needToBeRefreshed = false;
                if (key?.GetValue("ProxyEnable") == null || key.GetValue("ProxyEnable").ToString() == "0")
                {
                    key?.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
                    needToBeRefreshed = true;
                }

                if (key?.GetValue("ProxyServer") == null ||
                    key.GetValue("ProxyServer").ToString() != "http=localhost:8087;https=localhost:8087")
                {
                    key?.SetValue("ProxyServer", "http=localhost:8087;https=localhost:8087", RegistryValueKind.String);
                    needToBeRefreshed = true;
                }

                if (key?.GetValue("ProxyOverride") == null || key.GetValue("ProxyOverride").ToString() != ProxyOverrideValue)
                {
                    key?.SetValue("ProxyOverride", ProxyOverrideValue, RegistryValueKind.String);
                    needToBeRefreshed = true;
                }

                if (needToBeRefreshed)
                {
                    RefreshBrowserSettings();
                }
            }
            catch (Exception e)
            {
                global::Logger.Log.Instance.Fatal(e.Message);
            }
        }

        public static void DisableSystemProxyForAllLocalUsers()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                var regName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";
                var localmachine = Registry.LocalMachine;
                var key = localmachine.OpenSubKey(regName, true) ??
                          localmachine.CreateSubKey(regName);

                ProxySettingsPerUser(false);
                if (key?.GetValue("ProxyEnable") == null || key.GetValue("ProxyEnable").ToString() == "1")
                {
                    key?.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception e)
            {
                global::Logger.Log.Instance.Fatal(e.Message);
            }

            RefreshBrowserSettings();
        }

        public static void ProxySettingsPerUser(bool enable)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                var regName = "SOFTWARE\\Policies\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";
                var localmachine = Registry.LocalMachine;
                var key = localmachine.OpenSubKey(regName, true) ??
                          localmachine.CreateSubKey(regName);
                var oppositeValue = Convert.ToInt32(!enable).ToString();
                if (key?.GetValue("ProxySettingsPerUser") == null ||
                    key.GetValue("ProxySettingsPerUser").ToString() == oppositeValue)
                {
                    key?.SetValue("ProxySettingsPerUser", Convert.ToInt32(enable), RegistryValueKind.DWord);
                }
            }
            catch (Exception e)
            {
                global::Logger.Log.Instance.Fatal(e.Message);
            }
        }

        public void RestoreSettingsAndStop()
        {
            DisableSystemProxyForAllLocalUsers();
            _proxyServer.DisableSystemHttpProxy();
            _proxyServer.DisableSystemHttpsProxy();
            Stop();
        }

        public void Stop()
        {
            _explicitEndPoint.BeforeTunnelConnectRequest -= OnBeforeTunnelConnectRequest;
            _explicitEndPoint.BeforeTunnelConnectResponse -= OnBeforeTunnelConnectResponse;

            _proxyServer.BeforeRequest -= OnRequest;
            _proxyServer.BeforeResponse -= OnResponse;
            _proxyServer.ServerCertificateValidationCallback -= OnCertificateValidation;
            _proxyServer.ClientCertificateSelectionCallback -= OnCertificateSelection;

            _proxyServer.Stop();
        }

        private async Task OnBeforeTunnelConnectRequest(object sender, TunnelConnectSessionEventArgs e)
        {
            await Task.Run(() =>
            {
                string hostname = e.HttpClient.Request.RequestUri.Host;
                e.GetState().PipelineInfo.AppendLine("OnBeforeTunnelConnectRequest:" + hostname);
                foreach (var allowedHost in Hosts.GetAllowedHosts().Where(suffix => hostname.Contains(suffix.TrimStart('*'))))
                {
                    e.DecryptSsl = false;
                }

                var ip = e.ClientLocalEndPoint.Address;
                if (!ip.Equals(IPAddress.Loopback) && !ip.Equals(IPAddress.IPv6Loopback))
                {
                    e.HttpClient.UpStreamEndPoint = new IPEndPoint(ip, 0);
                }
            }, CancellationToken);
        }

        private void WebSocket_DataSent(object sender, DataEventArgs e)
        {
            var args = (SessionEventArgs)sender;
            WebSocketDataSentReceived(args, e, true);
        }

        private void WebSocket_DataReceived(object sender, DataEventArgs e)
        {
            var args = (SessionEventArgs)sender;
            WebSocketDataSentReceived(args, e, false);
        }

        private void WebSocketDataSentReceived(SessionEventArgs args, DataEventArgs e, bool sent)
        {
            if (args?.WebSocketDecoderReceive == null)
            {
                return;
            }
            var frames = args.WebSocketDecoderReceive.Decode(e.Buffer, e.Offset, e.Count);
            foreach (var frame in frames)
            {
                if (frame.OpCode == WebsocketOpCode.Binary)
                {
                    var data = frame.Data.ToArray();
                    string hex = BitConverter.ToString(data);
                }
            }
        }

        private Task OnBeforeTunnelConnectResponse(object sender, TunnelConnectSessionEventArgs e)
        {
            e.GetState().PipelineInfo.AppendLine("OnBeforeTunnelConnectResponse:" + e.HttpClient.Request.RequestUri?.ToString());
            return Task.CompletedTask;
        }

        private async Task OnResponse(object sender, SessionEventArgs e)
        {
            await Task.Run(() =>
            {
                e.GetState().PipelineInfo.AppendLine("OnResponse");
                if (e.HttpClient.ConnectRequest?.TunnelType == TunnelType.Websocket)
                {
                    e.DataSent += WebSocket_DataSent;
                    e.DataReceived += WebSocket_DataReceived;
                }
            }, CancellationToken);
        }

        private async Task OnAfterResponse(object sender, SessionEventArgs e)
        {
            await Task.Run(() =>
            {

            }, CancellationToken);
        }

        public Task OnCertificateValidation(object sender, CertificateValidationEventArgs e)
        {
            e.GetState().PipelineInfo.AppendLine("OnCertificateValidation");
            if (e.SslPolicyErrors == SslPolicyErrors.None)
            {
                e.IsValid = true;
            }
            return Task.CompletedTask;
        }

        public Task OnCertificateSelection(object sender, CertificateSelectionEventArgs e)
        {
            e.GetState().PipelineInfo.AppendLine("OnCertificateSelection");
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _cancellationTokenSource.Dispose();
            _proxyServer.Dispose();
        }

        private async Task OnRequest(object sender, SessionEventArgs e)
        {
            e.GetState().PipelineInfo.AppendLine("OnRequest:" + e.HttpClient.Request.RequestUri?.ToString());
            var ip = e.ClientLocalEndPoint.Address;
            if (!ip.Equals(IPAddress.Loopback) && !ip.Equals(IPAddress.IPv6Loopback))
            {
                e.HttpClient.UpStreamEndPoint = new IPEndPoint(ip, 0);
            }
            await Task.Run(() =>
            {
                try
                {
                    var hostname = e.HttpClient.Request.RequestUri.Host;
                    var uri = e.IsHttps ? new Uri("https://" + hostname) : new Uri("http://" + hostname);

                    if (WhiteList.DomainList.Contains(hostname))
                    {
                        return;
                    }

                    if (e.HttpClient.Request.RequestUri.AbsoluteUri.Contains(RemoteServer.Core.EndPointsConfig.WebSite) ||
                        e.HttpClient.Request.RequestUri.AbsoluteUri.Contains(
                            RemoteServer.Core.EndPointsConfig.Api) ||
                        e.HttpClient.Request.RequestUri.AbsoluteUri.Contains(RemoteServer.Core.EndPointsConfig.WsApi))
                    {
                        return;
                    }

                    if (!e.HttpClient.Request.RequestUri.IsFile ||
                        !e.HttpClient.Request.RequestUri.AbsoluteUri.ToLower().EndsWith(".js") ||
                        !e.HttpClient.Request.RequestUri.AbsoluteUri.ToLower().EndsWith(".js?") ||
                        e.HttpClient.Request.RequestUri.IsAbsoluteUri ||
                        e.HttpClient.Request.RequestUri.AbsoluteUri.Contains(hostname))
                    {
                        if (!Filter.EnabledFilter || !Config.EnabledConfig || _catClient.LocalUser == null)
                        {
                            return;
                        }

                        if (_catClient.Filter_UriValidationFast(uri, e))
                        {
                            return;
                        }

                        if (_catClient.Filter_SmallImagesWhiteListing(e))
                        {
                            return;
                        }

                        _catClient.Filter_UriValidationFull(uri, e);
                    }
                }
                catch (Exception exception)
                {
                    global::Logger.Log.Instance.Fatal(exception.Message);
                }
            }, CancellationToken);
        }
    }
}
