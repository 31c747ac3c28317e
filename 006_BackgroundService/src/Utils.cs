/*
 * Resolves this machine's host name through DNS and returns the last IPv4 address listed, as text.
 * It throws a bare Exception when there is none. SignalSender uses the result as its server
 * address.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace BackgroundService
{
    public class Utils
    {
        public static string GetLocalIpAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            var ipAddress = string.Empty;
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddress = ip.ToString();
                }
            }

            if (string.IsNullOrEmpty(ipAddress))
                throw new Exception();
            return ipAddress;
        }
    }
}
