/*
 * Describes a PIN by its hash, the name of the hash type and the PIN's length; no field holds the
 * plain PIN.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class Pin
    {
        public int Id { get; set; }
        public string pin_hash { get; set; }
        public string pin_hash_type { get; set; }
        public int pin_length { get; set; }

        public Pin() { }

        public Pin(string pinHash, string pinHashType, int pinLength)
        {
            pin_hash = pinHash;
            pin_hash_type = pinHashType;
            pin_length = pinLength;
        }
    }
}
