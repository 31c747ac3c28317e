/*
 * Per-profile refresh settings: a location distance and refresh times for battery and volume
 * readings, stored as ints whose units the caller decides. The empty constructor leaves all three
 * at 0.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class ProfileSettings
    {
        public int location_distance { get; set; }
        public int battery_refresh_time { get; set; }
        public int volume_refresh_time { get; set; }

        public ProfileSettings()
        { }

        public ProfileSettings(int locationDistance, int batteryRefreshTime, int volumeRefreshTime)
        {
            location_distance = locationDistance;
            battery_refresh_time = batteryRefreshTime;
            volume_refresh_time = volumeRefreshTime;
        }
    }
}
