/*
 * Reads the user name WMI reports for the computer's interactive session and converts that account
 * name into its SID string. Callers use it to learn which account is signed in.
 */
using System.Linq;
using System.Management;
using System.Security.Principal;

namespace SystemInformation
{
    public class CurrentSystemUserHelper
    {
        public static string GetSid()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
            using (var users = searcher.Get())
            {
                // No interactive user (a service start, a remote session): no SID.
                var userName = users.Cast<ManagementBaseObject>().First()["UserName"] as string;
                return userName == null ? null : new NTAccount(userName)
                     .Translate(typeof(SecurityIdentifier))
                     .ToString();
            }
        }
    }
}
