/*
 * Data shapes for the device configuration exchange. ConfigRequest carries the device's public
 * value, its UUID key and a device key part. ConfigKeys holds API credentials, an encryption key
 * and IV, and a server key part. SystemKeys is the same set without key_part_server, and none of
 * these types sets or checks the encoding of its strings.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class ConfigRequest
    {
        public string device_public { get; set; }
        public string device_uuid_key { get; set; }
        public string key_part_device { get; set; }

        public ConfigRequest(string devicePublic, string deviceUuidKey, string keyPartDevice)
        {
            device_public = devicePublic;
            device_uuid_key = deviceUuidKey;
            key_part_device = keyPartDevice;
        }
    }

    /// <summary>
    /// Each property maps by name to a snake_case JSON key; key_part_server is the only field that
    /// SystemKeys lacks.
    /// </summary>
    [Serializable]
    public class ConfigKeys
    {
        public string api_key { get; set; }
        public string api_secret { get; set; }
        public string encrypt_key { get; set; }
        public string encrypt_iv { get; set; }
        public string key_part_server { get; set; }

        public ConfigKeys(string apiKey, string apiSecret, string encryptKey, string encryptIv, string keyPartServer)
        {
            api_key = apiKey;
            api_secret = apiSecret;
            encrypt_key = encryptKey;
            encrypt_iv = encryptIv;
            key_part_server = keyPartServer;
        }
    }

    [Serializable]
    public class SystemKeys
    {
        public string api_key { get; set; }
        public string api_secret { get; set; }
        public string encrypt_key { get; set; }
        public string encrypt_iv { get; set; }

        public SystemKeys(string apiKey, string apiSecret, string encryptKey, string encryptIv)
        {
            api_key = apiKey;
            api_secret = apiSecret;
            encrypt_key = encryptKey;
            encrypt_iv = encryptIv;
        }
    }
}
