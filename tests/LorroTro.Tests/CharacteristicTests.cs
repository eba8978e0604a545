using LorroTro.DeviceFramework;
using Xunit;

namespace LorroTro.Tests
{
    public class CharacteristicTests
    {
        [Fact]
        public void RawValueRoundTripsThroughTypeCode()
        {
            var type = App.Extended.DeviceFramework.Characteristic.TypeCodeFromValue(12.5);
            var raw = Characteristic.ValueToRawValue(12.5);
            Assert.Equal(12.5, Characteristic.RawValueToValue(raw, type));
        }
    }
}
