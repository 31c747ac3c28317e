// Stand-in for the DeviceId.Windows package (not served here): the Windows-only part of DeviceIdBuilder
// that SystemInformation.Device calls. Written from its callers.
using System;
using System.Linq;
using System.Management;
using DeviceId.Components;

namespace DeviceId
{
    public class WindowsDeviceIdBuilder
    {
        private readonly DeviceIdBuilder _builder;

        public WindowsDeviceIdBuilder(DeviceIdBuilder builder)
        {
            _builder = builder;
        }

        public WindowsDeviceIdBuilder AddMotherboardSerialNumber()
        {
            _builder.AddComponent("MotherboardSerialNumber", new DeviceIdComponent(() =>
            {
                using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard"))
                    return searcher.Get().Cast<ManagementBaseObject>().Select(o => o["SerialNumber"] as string).FirstOrDefault();
            }));
            return this;
        }
    }

    public static class WindowsDeviceIdBuilderExtensions
    {
        public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilderConfiguration)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                windowsBuilderConfiguration(new WindowsDeviceIdBuilder(builder));
            return builder;
        }
    }
}
