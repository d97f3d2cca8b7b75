/*
 * Holds a long-term key of up to 16 bytes with two flags, LE Secure Connections and authenticated.
 * The 17-byte wire form is a 16-byte key area followed by one flag byte. In that byte bit 0 is
 * Lesc, bit 1 is Auth and bits 2–7 give the key length. Encoding pads the key area with zeros, and
 * decoding reads the flag byte before copying the key.
 */
using System;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public class BleGapEncInfo : IEncodable
    {
        public bool Lesc { get; private set; }
        public bool Auth { get; private set; }
        public byte[] LongTermKey { get; private set; }

        public BleGapEncInfo()
        {
            this.LongTermKey = new byte[0];
            this.Auth = false;
            this.Lesc = false;
        }

        public BleGapEncInfo(BleGapEncInfo source)
        {
            // When the source key is null the copy's key stays null; otherwise the bytes go into a
            // new array, so changing one does not affect the other.
            if (source.LongTermKey != null)
            {
                this.LongTermKey = new byte [source.LongTermKey.Length];
                Array.Copy(source.LongTermKey, this.LongTermKey, this.LongTermKey.Length);
            }
            this.Auth = source.Auth;
            this.Lesc = source.Lesc;
        }

        public BleGapEncInfo(byte[] longTermKey, bool auth, bool lesc)
        {
            if (longTermKey == null)
                throw new ArgumentNullException("longTermKey");
            // Keys longer than 16 bytes are rejected because Encode reserves exactly 16 bytes for
            // the key.
            if (longTermKey.Length > 16)
                throw new ArgumentException("LTK must be shorter or equal to 16 bytes", "longTermKey");
            this.LongTermKey = new byte[longTermKey.Length];
            Array.Copy(longTermKey, 0, this.LongTermKey, 0, longTermKey.Length);
            this.Auth = auth;
            this.Lesc = lesc;
        }

        public BleGapEncInfo(byte[] data, ref int offset)
        {
            // The flag byte sits after the 16-byte key area, so it is read first to learn the key
            // length.
            this.Lesc = (data[offset + 16] & 0x01) != 0x00;
            this.Auth = (data[offset + 16] & 0x02) != 0x00;

            // Bits 2–7 give the key length; flag byte 0x42 means length 16, Auth set, Lesc clear.
            var length = (data[offset + 16] & 0xFC) >> 2;
            this.LongTermKey = new byte[length];
            Array.Copy(data, offset, this.LongTermKey, 0, length);

            // Advances past the full 17 bytes whatever the actual key length.
            offset = offset + 17;
        }

        public DataBlock Encode()
        {
            var data = new DataBlock();

            var buffer = new byte[16];				// Data is always of 16 bytes, independent of the key length
            Array.Copy(this.LongTermKey, 0, buffer, 0, this.LongTermKey.Length);
            data.Add(buffer);

            var stateByte = (byte)0;
            if (this.Lesc)
                stateByte |= (byte)0x01;
            if (this.Auth)
                stateByte |= (byte)0x02;
            // Example: a 16-byte key with Auth only gives 0x02 | (16 << 2) = 0x42.
            stateByte |= (byte)((this.LongTermKey.Length & 0x3F) << 2);
            data.Add(stateByte);

            return data;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Lesc:{0}", Lesc);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Auth:{0}", Auth);

            if (sb.Length > 0) sb.Append(", ");
            // Prints the key as hex prefixed with 0x, or "-" when no key array exists.
            sb.AppendFormat("LTK:{0}", LongTermKey != null ? "0x" + BinaryString.ToString(LongTermKey) : "-");

            return sb.ToString();
        }
    }
}
