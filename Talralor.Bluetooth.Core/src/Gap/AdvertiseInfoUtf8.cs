using System.Text;
using System;

namespace Talralor.Bluetooth.Core.Gap
{
    /// <summary>
    /// Implementation of the advertising data types consisting of a text in UTF-8 format
    /// </summary>
    public sealed class AdvertiseInfoUtf8 : AdvertiseInfo
    {
        /// <summary>
        /// Decoded from Data on every access. Nothing is cached.
        /// </summary>
        public string Text
        {
            get
            {
                return ByteArrayToUtf8(Data);
            }
        }

        public AdvertiseInfoUtf8(AdvertiseInfoType type, byte[] data)
            : base(type, data)
        {
        }

        public AdvertiseInfoUtf8(AdvertiseInfoType type, string text)
            : base(type, Utf8ToByteArray(text))
        {
        }

        public AdvertiseInfoUtf8(byte type, byte[] data)
            : this((AdvertiseInfoType)type, data)
        {
        }

        /// <summary>
        /// Textual representation of the data contents
        /// </summary>
        public override string DataText
        {
            get { return Text; }
        }

        /// <summary>
        /// Textual representation of the message
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}: '{1}'", Type, Text);
        }

        /// <summary>
        /// Convert a string to a UTF-8 byte array
        /// </summary>
        public static byte[] Utf8ToByteArray(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// Convert a UTF-8 encoded byte array to a string
        /// </summary>
        public static string ByteArrayToUtf8(byte[] b)
        {
            try
            {
                // Invalid UTF-8 sequences do not throw in Encoding.UTF8.GetString by default; they
                // become replacement characters.
                return Encoding.UTF8.GetString(b, 0, b.Length);
            }
            catch (Exception)
            {
                // Returned when decoding throws, for example on a null array.
                return "(null)";
            }
        }
    }
}
