/*
 * Holds a 16-byte key that defaults to all zeros or is built by copying either another Irk or a
 * caller array of exactly 16 bytes, and prints it after "0x".
 */
using System;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Core.Smp
{
    public class Irk
    {
        private byte[] _data;

        public byte[] Data
        {
            get { return _data; }
            private set { _data = value; }
        }

        #region Constructors

        /// <summary>
        /// Generates a zero padded IRK
        /// </summary>
        public Irk()
        {
            Data = new byte[16];
        }

        /// <summary>
        /// Copies the source's 16 bytes into a new array; when the source has no data, Data stays
        /// null and ToString prints "-".
        /// </summary>
        public Irk(Irk source)
        {
            if (source.Data != null)
            {
                Data = new byte[16];
                Array.Copy(source.Data, Data, 16);
            }
        }

        /// <summary>
        /// Use this constructor if you have an exactly 16 bytes IRK
        /// </summary>
        /// <param name="data">16 bytes IRK</param>
        public Irk(byte[] data)
        {
            // Rejects null and any length other than 16 before copying, so the key never shares
            // the caller's array.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (data.Length != 16)
            {
                throw new ArgumentException("IRK must be an array of 16 bytes", "data");
            }

            Data = new byte[16];
            Array.Copy(data, 0, Data, 0, 16);
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            var string2 = new StringBuilder();
            string2.AppendFormat("{0}", Data != null ? "0x" + BinaryString.ToString(Data) : "-");
            return string2.ToString();
        }

        #endregion
    }
}
