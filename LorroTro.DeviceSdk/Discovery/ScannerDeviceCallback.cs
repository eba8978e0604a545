/*
 * Receives the scanner that reported a device, together with the device itself.
 */
namespace LorroTro.DeviceSdk.Discovery
{
    public delegate void ScannerDeviceCallback(IDeviceScanner scanner, IScannedDevice device);
}
