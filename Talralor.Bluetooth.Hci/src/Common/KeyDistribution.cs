/*
 * Holds three key distribution flags and converts them to and from a single byte, with Enc as bit
 * 0x01, Id as 0x02 and Sign as 0x04.
 */
using System;
using System.Text;

namespace Talralor.Bluetooth.Hci.Common
{
    public class KeyDistribution : IEncodable
    {
        public bool Enc { get; set; }
        public bool Id { get; set; }
        public bool Sign { get; set; }
        /// <summary>
        /// Produces the same byte that Encode emits; for example, Enc and Sign set gives 1 | 4 = 5.
        /// </summary>
        public byte Raw
        {
            get
            {
                byte result = 0;
                if (Enc) result |= 1;
                if (Id) result |= 2;
                if (Sign) result |= 4;
                return result;
            }
        }

        public KeyDistribution()
        {
            Enc = false;
            Id = false;
            Sign = false;
        }

        /// <summary>
        /// Reads only data[offset], and bits above 0x04 are ignored, so they are lost if the object
        /// is encoded again.
        /// </summary>
        public KeyDistribution(Byte[] data, Int32 offset)
        {
            Enc = ((data[offset] & 1) != 0);
            Id = ((data[offset] & 2) != 0);
            Sign = ((data[offset] & 4) != 0);
        }

        public DataBlock Encode()
        {
            byte tmpByte = 0x00;
            if (Enc) tmpByte |= 0x01;
            if (Id) tmpByte |= 0x02;
            if (Sign) tmpByte |= 0x04;
            return new DataBlock() { tmpByte };
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Enc:{0}", Enc);
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Id:{0}", Id);
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Sign:{0}", Sign);
            return sb.ToString();
        }
    }
}
