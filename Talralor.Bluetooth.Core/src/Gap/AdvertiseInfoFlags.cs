/*
 * Specialises an advertising element whose payload is a single flags byte, keeping that byte in
 * Flags and rendering it as hex followed by the names of its set bits.
 */
using System;
using System.Text;

namespace Talralor.Bluetooth.Core.Gap
{
    public sealed class AdvertiseInfoFlags : AdvertiseInfo
    {
        private byte _flags;

        public byte Flags
        {
            get { return _flags; }
            private set { _flags = value; }
        }

        /// <summary>
        /// The base constructor copies the payload first; this one then insists on exactly one byte
        /// and keeps it as Flags. The type argument is not checked, so any type code is accepted.
        /// </summary>
        public AdvertiseInfoFlags(AdvertiseInfoType type, byte[] data) : base(type, data)
        {
            if(data == null || data.Length != 1)
            {
                throw new ArgumentException("Data for flags advertisement info must have a length of one octet");
            }
            Flags = data[0];
        }

        public AdvertiseInfoFlags(byte type, byte[] data) : this((AdvertiseInfoType)type, data)
        {
        }

        /// <summary>
        /// Wraps a lone flags byte in a one-element array so it goes through the same length check.
        /// </summary>
        public AdvertiseInfoFlags(AdvertiseInfoType type, byte flags) : this(type, new[] {flags})
        {
        }

        /// <summary>
        /// Lists a name for each of bits 0x01 through 0x10 that is set, separated by commas; higher
        /// bits show only in the hex. For example, 0x06 gives "0x06 (LE General Discoverable Mode,
        /// BR/EDR Not Supported)", 0x00 gives "0x00 (none)", and 0x20 alone gives "0x20 ()" because
        /// it is nonzero but matches no named bit.
        /// </summary>
        public override string DataText
        {
            get
            {
                var stringBuilder = new StringBuilder();
                if(Flags != 0x00)
                {
                    if((Flags & 0x01) != 0)
                    {
                        if(stringBuilder.Length>0)
                        {
                            stringBuilder.Append(", ");
                        }
                        stringBuilder.Append("LE Limited Discoverable Mode");
                    }
                    if ((Flags & 0x02) != 0)
                    {
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append(", ");
                        }
                        stringBuilder.Append("LE General Discoverable Mode");
                    }
                    if ((Flags & 0x04) != 0)
                    {
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append(", ");
                        }
                        stringBuilder.Append("BR/EDR Not Supported");
                    }
                    if ((Flags & 0x08) != 0)
                    {
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append(", ");
                        }
                        stringBuilder.Append("Simultaneous LE and BR/EDR to Same Device Capable(Controller)");
                    }
                    if ((Flags & 0x10) != 0)
                    {
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append(", ");
                        }
                        stringBuilder.Append("Simultaneous LE and BR/EDR to Same Device Capable(Host)");
                    }
                }
                else
                {
                    stringBuilder.Append("none");
                }

                return string.Format("0x{0:X2} ({1})", Flags, stringBuilder.ToString());
            }
        }
    }
}
