/*
 * Per-packet hook: the Should checks select packets, and Encode and Decode act on a byte buffer
 * without returning a value.
 */
using System.Net.Sockets;

namespace LorroTro.DeviceSdk.Discovery
{
    public interface IScannerCoder
    {
        bool ShouldEncode(object packet);
        bool ShouldDecode(object packet);

        void Encode(byte[] buffer);
        void Decode(byte[] buffer);
    }
}
