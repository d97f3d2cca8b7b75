using System.Runtime.CompilerServices;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Log;
using System.IO.Ports;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Protocol;

namespace Talralor.BleLibrary.BlueGiga.BGAPI
{
    internal sealed partial class BgApiEventHub
    {
        /// <summary>
        /// Sends one already-encoded packet to the module over the given connection, after first
        /// announcing it to the PacketSent handlers. The data array must hold exactly one whole packet,
        /// header included, because it is both parsed and sent as a single unit.
        /// </summary>
        internal void WritePacket(IConnection connection, byte[] data)
        {
            // The packet is parsed before anything goes out, so a buffer shorter than 4 bytes or
            // with a length field that disagrees with its size throws here and nothing is
            // transmitted.
            this.packetSentHandlers.Invoke(this, new BLE.Protocol.ResponsePacket(data, 0, data.Length));
            // When packetMode is set, a single length byte goes ahead of the packet. The cast keeps only
            // the low 8 bits, so a 300-byte packet would be prefixed with 44.
            if (this.packetMode)
            {
                connection.TransmitData(new byte[]
				{
					(byte)data.Length
				}, 0, 1);
            }
            // The packet body always follows any prefix, so the receiver sees the length byte
            // first and then exactly that many bytes.
            connection.TransmitData(data, 0, data.Length);
        }
        private static readonly object syncRoot = new object();
        private static ILog log = null;
    }
}
