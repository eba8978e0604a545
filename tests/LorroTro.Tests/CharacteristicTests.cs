/*
 * Pins small rules of the device framework: converting a value to raw form and back, the
 * distinctness of three characteristic type identifiers, the two-way link between services, and
 * the legacy device type name.
 */
using System;
using LorroTro.DeviceFramework;
using Xunit;

namespace LorroTro.Tests
{
    public class CharacteristicTests
    {
        [Fact]
        public void RawValueRoundTripsThroughTypeCode()
        {
            // The type code comes from the extended class of the same name, while the raw
            // conversion uses the framework's own class, so the round trip crosses both. 12.5 must
            // come back exactly.
            var type = App.Extended.DeviceFramework.Characteristic.TypeCodeFromValue(12.5);
            var raw = Characteristic.ValueToRawValue(12.5);
            Assert.Equal(12.5, Characteristic.RawValueToValue(raw, type));
        }

        [Fact]
        public void InUseAndLockStateTypesAreDistinct()
        {
            Assert.NotEqual(Characteristic.InUse, Characteristic.CurrentLockState);
            Assert.NotEqual(Characteristic.InUse, Characteristic.DesiredLockState);
            Assert.NotEqual(Characteristic.CurrentLockState, Characteristic.DesiredLockState);
        }

        [Fact]
        public void ReplacingLinkedServiceMovesBackLink()
        {
            var owner = new Service();
            var oldLink = new Service();
            var newLink = new Service();
            owner.LinkedServices.Add(oldLink);

            // Setting an index of LinkedServices must drop the owner from the old service's list
            // and add it to the new one's, leaving the owner with the single new link.
            owner.LinkedServices[0] = newLink;

            Assert.DoesNotContain(owner, oldLink.LinkedServices);
            Assert.Contains(owner, newLink.LinkedServices);
            Assert.Equal(newLink, Assert.Single(owner.LinkedServices));
        }

        [Fact]
        public void LegacyDeviceTypeNameReadsBack()
        {
            // Converting the code to a name and back must give the same code.
            Assert.Equal(DeviceTypeCode.Legacy, Device.TypeCodeFromName(Device.TypeCodeToName(DeviceTypeCode.Legacy)));
        }
    }
}
