/*
 * Bit flags that can be combined, and LocalProtocol makes both Phoenix workers refuse the device.
 */
using System;

namespace LorroTro.DeviceSdk.Networking
{
    [Flags]
    public enum PhoenixDeviceFlags
    {
        WifiSetup = 1 << 0,
        HomekitOnboarded = 1 << 1,
        CloudOnboarded = 1 << 2,
        LocalProtocol = 1 << 3
    }
}
