using Titanium.Web.Proxy.EventArguments;

namespace NetworkFilter
{
    public static class ProxyEventArgsBaseExtensions
    {
        public static ClientState GetState(this ProxyEventArgsBase args) {
            if (args.ClientUserData == null) {
                args.ClientUserData = new ClientState();
            }
            return (ClientState)args.ClientUserData;
        }
    }
}
