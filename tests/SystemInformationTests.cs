using SystemInformation;
using Xunit;

namespace Tests
{
    public class SystemInformationTests
    {
        [Fact]
        public void DeviceUuidIsStableForOneSidAndDiffersBetweenSids()
        {
            Assert.Equal(Device.GetDeviceUuid("S-1-5-21-1001"), Device.GetDeviceUuid("S-1-5-21-1001"));
            Assert.NotEqual(Device.GetDeviceUuid("S-1-5-21-1001"), Device.GetDeviceUuid("S-1-5-21-1002"));
        }

        [Fact]
        public void UniqueKeyIsFirstAndLastFourCharactersOfDeviceId()
        {
            var id = Device.Serial;
            Assert.Equal(id.Substring(0, 4) + id.Substring(id.Length - 4), Device.GetUniqueKey());
        }
    }
}
