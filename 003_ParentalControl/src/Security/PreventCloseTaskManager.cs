/*
 * Adds a deny-all entry for the Everyone group at the front of this process's own DACL. Other
 * callers are then refused the process access rights listed here when they open the process. Init
 * reads the current descriptor with GetKernelObjectSecurity and inserts the entry at index 0, so
 * it is checked before any allow entries. It then writes the DACL back with
 * SetKernelObjectSecurity. Any failed read or write throws Win32Exception.
 */
#region

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

#endregion

namespace ParentalControl.Security
{
    public static class PreventCloseTaskManager
    {
        /// <summary>
        /// Process access-mask bits; only ProcessAllAccess is used, made of the standard rights,
        /// Synchronize and the low 0xFFF process-specific bits.
        /// </summary>
        [Flags]
        private enum ProcessAccessRights
        {
            ProcessCreateProcess = 0x080,
            ProcessCreateThread = 0x002,
            ProcessDupHandle = 0x040,
            ProcessQueryInformation = 0x0400,
            ProcessQueryLimitedInformation = 0x1000,
            ProcessSetInformation = 0x0200,
            ProcessSetQuota = 0x0100,
            ProcessSuspendResume = 0x0800,
            ProcessTerminate = 0x0001,
            ProcessVmOperation = 0x0008,
            ProcessVmRead = 0x0010,
            ProcessVmWrite = 0x0020,
            Delete = 0x10000,
            ReadControl = 0x20000,
            Synchronize = 0x100000,
            WriteDac = 0x40000,
            WriteOwner = 0x80000,
            StandardRightsRequired = Delete | ReadControl | WriteDac | WriteOwner,
            ProcessAllAccess = StandardRightsRequired | Synchronize | 0xFFF
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetKernelObjectSecurity(IntPtr handle, int securityInformation,
            [Out] byte[] pSecurityDescriptor, uint nLength, out uint lpnLengthNeeded);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetKernelObjectSecurity(IntPtr handle, int securityInformation,
            [In] byte[] pSecurityDescriptor);

        /// <summary>
        /// Returns a pseudo-handle for the current process, which needs no closing.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        public static void Init()
        {
            var handle = GetCurrentProcess();
            var sd = GetProcessSecurityDescriptor(handle);
            // If the descriptor has no DACL, nothing is inserted and the descriptor is written
            // back unchanged.
            sd.DiscretionaryAcl?.InsertAce(0, new CommonAce(
                AceFlags.None, AceQualifier.AccessDenied, (int) ProcessAccessRights.ProcessAllAccess,
                new SecurityIdentifier(WellKnownSidType.WorldSid, null), false, null));
            SetProcessSecurityDescriptor(handle, sd);
        }

        private static RawSecurityDescriptor GetProcessSecurityDescriptor(IntPtr processHandle)
        {
            var psd = new byte[0];
            // A zero-length first call only reports the size needed; its return value is ignored.
            GetKernelObjectSecurity(processHandle, (int) (SecurityInfos.DiscretionaryAcl), psd, 0, out var bufSizeNeeded);

            // Sizes above 32767 are refused before any buffer is allocated.
            if (bufSizeNeeded > 32767)
                throw new Win32Exception();

            // The second call fills a buffer of exactly the reported size. Because SetLastError is
            // true, Win32Exception picks up the call's error code.
            if (!GetKernelObjectSecurity(processHandle, (int) (SecurityInfos.DiscretionaryAcl),
                    psd = new byte[bufSizeNeeded], bufSizeNeeded, out bufSizeNeeded)) throw new Win32Exception();

            return new RawSecurityDescriptor(psd, 0);
        }

        public static void SetProcessSecurityDescriptor(IntPtr processHandle, RawSecurityDescriptor descriptor)
        {
            // Serializes the whole descriptor to bytes; only its DACL part is applied, because
            // only DiscretionaryAcl is passed.
            var rawsd = new byte[descriptor.BinaryLength];
            descriptor.GetBinaryForm(rawsd, 0);
            if (!SetKernelObjectSecurity(processHandle, (int) (SecurityInfos.DiscretionaryAcl), rawsd))
                throw new Win32Exception();
        }
    }
}
