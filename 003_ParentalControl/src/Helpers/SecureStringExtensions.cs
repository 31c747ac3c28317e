/*
 * Compares two SecureStrings character by character in unmanaged copies that are zeroed and
 * freed afterwards, so neither becomes a managed string.
 */
using System;
using System.Runtime.InteropServices;

namespace ParentalControl.Helpers
{
    public static class SecureStringExtensions
    {
        public static bool IsEqualTo(this System.Security.SecureString first, System.Security.SecureString second)
        {
            if (first.Length != second.Length)
            {
                return false;
            }
            var firstPtr = IntPtr.Zero;
            var secondPtr = IntPtr.Zero;
            try
            {
                firstPtr = Marshal.SecureStringToBSTR(first);
                secondPtr = Marshal.SecureStringToBSTR(second);
                for (var i = 0; i < first.Length * 2; i += 2)
                {
                    if (Marshal.ReadInt16(firstPtr, i) != Marshal.ReadInt16(secondPtr, i))
                    {
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                Marshal.ZeroFreeBSTR(firstPtr);
                Marshal.ZeroFreeBSTR(secondPtr);
            }
        }
    }
}
