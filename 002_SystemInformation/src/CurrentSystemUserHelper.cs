using System.Linq;
using System.Management;
using System.Security.Principal;

namespace SystemInformation
{
    public class CurrentSystemUserHelper
    {
        public static string GetSid()
        {
            var scope = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem");
            return new NTAccount(scope.Get().Cast<ManagementBaseObject>().First()["UserName"] as string)
                 .Translate(typeof(SecurityIdentifier))
                 .ToString();
        }
    }
}
