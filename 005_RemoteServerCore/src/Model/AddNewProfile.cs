/*
 * Request body for creating a profile with a name, an avatar, report consent, and starting device
 * and internet usage periods.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class AddNewProfile
    {
        public string profile_name { get; set; }
        /// <summary>
        /// Stored as a string that starts as 0 unless the caller sets it.
        /// </summary>
        public string profile_age_bucket { get; set; } = "0";
        public string avatar_id { get; set; }
        public bool report_data_accept { get; set; }
        public List<DeviceUsageTime> device_usage_time { get; set; }
        public List<InternetUsageTime> internet_usage_time { get; set; }
    }
}
