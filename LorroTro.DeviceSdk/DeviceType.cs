/*
 * Every code is explicit, so adding or reordering members leaves existing values unchanged.
 */
namespace LorroTro.DeviceSdk
{
    public enum DeviceType
    {
        Mini = 0x00,
        Power = 0x01,

        Glass = 0x40,
        Legacy1 = 0x41,
        Legacy2 = 0x42,

        Home = 0x80
    }
}
