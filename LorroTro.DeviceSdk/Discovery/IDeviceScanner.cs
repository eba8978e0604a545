/*
 * A protocol-specific scanner that searches for a given time and reports the devices it finds
 * through the callback.
 */
using System;
using System.Threading.Tasks;
using System.Net.Sockets;

namespace LorroTro.DeviceSdk.Discovery
{
    public interface IDeviceScanner
    {
        string Name { get; }

        Task ScanAsync(ScannerContext ctx, TimeSpan timeout, ScannerDeviceCallback deviceCallback);
    }
}
