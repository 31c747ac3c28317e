using System;
using System.Runtime.InteropServices;

namespace SystemInformation
{
    public static class NetworkApi
    {
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern uint NetLocalGroupGetMembers(string servername, string localgroupname, int level, out IntPtr bufptr,
            int prefmaxlen, out int entriesread, out int totalentries, out IntPtr resumehandle);

        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr buffer);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LOCALGROUP_MEMBERS_INFO_2
        {
            public IntPtr lgrmi2_sid;
            public int lgrmi2_sidusage;
            public string lgrmi2_domainandname;
        }
    }
}
