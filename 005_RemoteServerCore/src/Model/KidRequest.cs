/*
 * Request body that links a device to a child profile by device UUID, label and serial plus the
 * child UUID. Each constructor argument fills exactly one snake_case key.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class KidRequest
    {
        public string device_uuid { get; set; }
        public string device_label { get; set; }
        public string child_uuid { get; set; }
        public string device_serial { get; set; }

        public KidRequest(string deviceUuid, string deviceLabel, string childUuid, string deviceSerial)
        {
            device_uuid = deviceUuid;
            device_label = deviceLabel;
            child_uuid = childUuid;
            device_serial = deviceSerial;
        }
    }
}
