/*
 * Exposes a fixed version code and the executing assembly's version string.
 */
using System.Reflection;

namespace SystemInformation
{
    public class Version
    {
        public static string Code => "2.2";
        public static string Name => Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
