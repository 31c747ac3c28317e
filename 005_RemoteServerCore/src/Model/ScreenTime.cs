/*
 * Screen time comes in two layouts. ScreenTime keeps parallel string lists of starts, ends and
 * durations for internet and for device use. UsageTime keeps lists of objects that each bundle one
 * start, end and duration. DeviceUsageTime and InternetUsageTime have identical fields but are
 * separate types, and AddNewProfile reuses both.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class ScreenTime
    {
        public bool success { get; set; }
        public string kid_id { get; set; }
        /// <summary>
        /// One period is read by index across the three internet lists, so start[i], end[i] and
        /// duration[i] belong together; nothing here checks that the lists are the same length.
        /// </summary>
        public List<string> internet_start_time { get; set; }
        public List<string> internet_end_time { get; set; }
        public List<string> internet_duration { get; set; }
        public List<string> device_start_time { get; set; }
        public List<string> device_end_time { get; set; }
        public List<string> device_duration { get; set; }
    }

    [Serializable]
    public class UsageTime
    {
        /// <summary>
        /// Times and durations here stay strings, so this code does no parsing or format checking.
        /// </summary>
        public List<InternetUsageTime> internet_usage_time { get; set; }
        public List<DeviceUsageTime> device_usage_time { get; set; }
    }

    [Serializable]
    public class DeviceUsageTime
    {
        public string start_time { get; set; }
        public string end_time { get; set; }
        public string duration { get; set; }

        public DeviceUsageTime(string startTime, string endTime, string duration)
        {
            start_time = startTime;
            end_time = endTime;
            this.duration = duration;
        }
    }

    [Serializable]
    public class InternetUsageTime
    {
        public string start_time { get; set; }
        public string end_time { get; set; }
        public string duration { get; set; }

        public InternetUsageTime(string startTime, string endTime, string duration)
        {
            start_time = startTime;
            end_time = endTime;
            this.duration = duration;
        }
    }
}
