/*
 * Reports facts about this machine: a motherboard-based device id, the host name, the OS version,
 * battery state and master volume. It also derives GUIDs from that id, either alone or mixed with
 * an account SID. The id strings and host name are computed once in static initializers, so every
 * call in the process reads the same values. Failures reading power status are logged and replaced
 * with fixed fallbacks.
 */
using DeviceId;
using Logger;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace SystemInformation
{
    public static class Device
    {
        public static string Serial = new DeviceIdBuilder().OnWindows(windows => windows.AddMotherboardSerialNumber()).ToString();
        private static readonly string DeviceId = new DeviceIdBuilder().OnWindows(windows => windows.AddMotherboardSerialNumber()).ToString();
        public static string Name = Dns.GetHostName();
        public static OperatingSystem OperatingSystem = Environment.OSVersion;

        public static Guid GetConfigDeviceUuid()
        {
            var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(DeviceId));
            // The GUID is the first 16 bytes of the SHA-256 hash of the UTF-8 device id. The same
            // motherboard id always yields the same GUID.
            return new Guid(hash.Take(16).ToArray());
        }

        public static Guid GetDeviceUuid(string localAccountSid)
        {
            // Interleaves the two strings character by character. For DeviceId "ABC" and SID
            // "12345", Zip gives "A1B2C3", and the next lines append the unmatched tail "45" to
            // make "A1B2C345".
            string combined = new string(DeviceId
                .Zip(localAccountSid, (a, b) => new[] { a, b })
                .SelectMany(c => c)
                .ToArray());
            int min = Math.Min(DeviceId.Length, localAccountSid.Length);
            // Zip stops at the shorter string. Whichever string is longer keeps its extra
            // characters here, and the other Substring(min) is empty.
            combined += DeviceId.Substring(min) + localAccountSid.Substring(min);
            var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(combined));
            return new Guid(hash.Take(16).ToArray());
        }

        public static string GetUniqueKey()
        {
            var sb = new StringBuilder();
            return sb.Append(DeviceId.Left(4)).Append(DeviceId.Right(4)).ToString();
        }

        public static ushort GetBatteryLevel()
        {
            try
            {
                // BatteryLifePercent is a fraction, so 0.85 becomes 85. The ushort cast drops any
                // fractional part.
                return (ushort)(System.Windows.Forms.SystemInformation.PowerStatus.BatteryLifePercent * 100);
            }
            catch (Exception e)
            {
                Log.Instance.Debug(e.StackTrace);
                return 0;
            }
        }

        public static bool IsBatteryCharging()
        {
            try
            {
                return System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online;
            }
            catch (Exception e)
            {
                Log.Instance.Debug(e.StackTrace);
                // If power status can't be read, the device is treated as charging.
                return true;
            }
        }

        public static ushort GetVolumeLevel()
        {
            return VolumeUtilities.GetMasterVolume();
        }

        public static ushort GetVolumeSoundMode()
        {
            return 2;
        }

        public static bool IsHeadphonesConnected()
        {
            return false;
        }
    }
}
