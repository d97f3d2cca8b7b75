using System.IO;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.Bluetooth.Hci.Usb;
using Talralor.DotNETLibrary.Utility;
using Xunit;

namespace Talralor.Bluetooth.Hci.Tests
{
    public class TransportTests
    {
        [Fact]
        public void HciCapture_WritesTheTrafficAsBtsnoop()
        {
            var file = Path.GetTempFileName();
            using (var b = new Bench(initialize: false))
            using (new HciCapture(b.Transport, file))
            {
                b.Host.Reset();
            }

            var bytes = File.ReadAllBytes(file);
            File.Delete(file);
            Assert.Equal("btsnoop\0", Encoding.ASCII.GetString(bytes, 0, 8));
            Assert.Equal(1u, BufferAccess.ReadUInt32BigEndian(bytes, 8));
            Assert.Equal(1001u, BufferAccess.ReadUInt32BigEndian(bytes, 12));
            // Sent command (flags 2), then received event (flags 3).
            Assert.Equal(2u, BufferAccess.ReadUInt32BigEndian(bytes, 16 + 8));
            Assert.Equal(new byte[] { 0x03, 0x0C, 0x00 }, bytes.Skip(16 + 24).Take(3));
            Assert.Equal(3u, BufferAccess.ReadUInt32BigEndian(bytes, 43 + 8));
            Assert.Equal(new byte[] { 0x0E, 0x04, 0x01, 0x03, 0x0C, 0x00 }, bytes.Skip(43 + 24));
        }

        [Fact]
        public void InterfaceUsb_GetList_FindsNoDeviceHere()
        {
            Assert.Empty(InterfaceUsb.GetList());
            Assert.Empty(InterfaceUsb.GetList(0x1915, 0xAD83));
        }

        [Theory]
        [InlineData("00112233445566778899AABBCCDDEEFF")]
        [InlineData("0")]
        public void KeyManager_Unlock_RefusesTheKey(string key)
        {
            Assert.Throws<KeyInvalidException>(() => KeyManager.Unlock(key));
        }
    }
}
