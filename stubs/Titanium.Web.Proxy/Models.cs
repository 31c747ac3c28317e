// Stand-in for the Titanium.Web.Proxy package (not served here): the explicit endpoint and its tunnel events,
// and the kinds of tunnel. Written from NetworkFilter's callers.
using System.Net;
using System.Threading.Tasks;
using Titanium.Web.Proxy.EventArguments;

namespace Titanium.Web.Proxy.Models
{
    public class ExplicitProxyEndPoint
    {
        public IPAddress IpAddress { get; }
        public int Port { get; }
        // The stand-in never decrypts, whatever this says.
        public bool DecryptSsl { get; }

        public ExplicitProxyEndPoint(IPAddress ipAddress, int port, bool decryptSsl)
        {
            IpAddress = ipAddress;
            Port = port;
            DecryptSsl = decryptSsl;
        }

        public event AsyncEventHandler<TunnelConnectSessionEventArgs> BeforeTunnelConnectRequest;
        public event AsyncEventHandler<TunnelConnectSessionEventArgs> BeforeTunnelConnectResponse;

        internal Task OnBeforeTunnelConnectRequest(TunnelConnectSessionEventArgs e) => AsyncEvents.RaiseAsync(BeforeTunnelConnectRequest, this, e);
        internal Task OnBeforeTunnelConnectResponse(TunnelConnectSessionEventArgs e) => AsyncEvents.RaiseAsync(BeforeTunnelConnectResponse, this, e);
    }

    /// <summary>What a CONNECT tunnel carries, told from the client's first bytes.</summary>
    public enum TunnelType
    {
        Unknown,
        Https,
        Websocket
    }
}
