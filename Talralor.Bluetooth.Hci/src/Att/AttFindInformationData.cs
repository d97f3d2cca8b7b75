/*
 * Holds one handle and UUID pair from a find-information response, either decoded from a buffer or
 * built from given values. The decoding constructor reads a little-endian 16-bit handle and treats
 * the remaining size - 2 bytes as a little-endian UUID. A size of 4 therefore gives a 16-bit UUID,
 * and 18 gives a 128-bit one.
 */
using System;
using Talralor.Bluetooth.Core;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Att
{
    public class AttFindInformationData
    {
        public ushort AttributeHandle { get; private set; }
        public Uuid Uuid { get; private set; }

        internal AttFindInformationData(byte[] buffer, int offset, int size)
        {
            AttributeHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset);

            // A size below 2 gives a negative length and throws.
            var tempUuid = new byte[size - 2];
            Array.Copy(buffer, offset + 2, tempUuid, 0, tempUuid.Length);

            Uuid = new Uuid(tempUuid, Endianness.LittleEndian);
        }

        public AttFindInformationData(ushort handle, Uuid uuid)
        {
            AttributeHandle = handle;
            Uuid = uuid;
        }

        public override string ToString()
        {
            return string.Format("Handle:{0}, Uuid:{1}", AttributeHandle, Uuid);
        }
    }
}
