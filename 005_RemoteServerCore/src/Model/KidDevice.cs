/*
 * Shapes for reporting a child device's state. DeviceConfig ties a profile id to one battery
 * reading and one volume reading, and each reading carries its own timestamp. Levels are ushort,
 * so they cannot go negative.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class DeviceConfig
    {
        public string profile_id { get; set; }
        public DeviceBattery device_battery { get; set; }
        public DeviceVolume device_volume { get; set; }

        public DeviceConfig(string profileId, DeviceBattery deviceBattery, DeviceVolume deviceVolume)
        {
            profile_id = profileId;
            device_battery = deviceBattery;
            device_volume = deviceVolume;
        }
    }

    [Serializable]
    public class DeviceBattery
    {
        public bool is_charging { get; set; }
        /// <summary>
        /// ushort allows 0 to 65535, and no narrower range, such as a percentage, is enforced here.
        /// </summary>
        public ushort battery_level { get; set; }
        /// <summary>
        /// A long value whose unit this code does not fix.
        /// </summary>
        public long timestamp { get; set; }

        public DeviceBattery(bool isCharging, ushort batteryLevel, long timestamp)
        {
            is_charging = isCharging;
            battery_level = batteryLevel;
            this.timestamp = timestamp;
        }
    }

    [Serializable]
    public class DeviceVolume
    {
        public ushort device_volume_level { get; set; }
        public ushort music_volume_level { get; set; }
        public ushort notification_volume_level { get; set; }
        public ushort sound_mode { get; set; }
        public bool is_headphones_connected { get; set; }
        public long timestamp { get; set; }

        /// <summary>
        /// Shortcut for a single level that copies it into device, music and notification volume,
        /// so level 7 sets all three to 7.
        /// </summary>
        public DeviceVolume(ushort level, ushort soundMode, bool isHeadphonesConnected, long timestamp)
        {
            device_volume_level = level;
            music_volume_level = level;
            notification_volume_level = level;
            sound_mode = soundMode;
            is_headphones_connected = isHeadphonesConnected;
            this.timestamp = timestamp;
        }

        /// <summary>
        /// Overload for the case where the three volume channels differ.
        /// </summary>
        public DeviceVolume(ushort deviceVolumeLevel, ushort musicVolumeLevel, ushort notificationVolumeLevel,
            ushort soundMode, bool isHeadphonesConnected, long timestamp)
        {
            device_volume_level = deviceVolumeLevel;
            music_volume_level = musicVolumeLevel;
            notification_volume_level = notificationVolumeLevel;
            sound_mode = soundMode;
            is_headphones_connected = isHeadphonesConnected;
            this.timestamp = timestamp;
        }
    }
}
