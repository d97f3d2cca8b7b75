using System.Text;

namespace Talralor.BleLibrary.Utility {
    /// <summary>
    /// A simple helper class to convert between byte[] and string (UTF-8 ecoding).
    /// </summary>
    public static class Converter {
        /// <summary>
        /// Converts an UTF-8 encoded string to a byte array.
        /// </summary>
        /// <param name="s">The string to convert.</param>
        /// <returns>The converted string.</returns>
        public static byte[] Utf8ToByteArray(string s) {
            // Encoding.UTF8.GetBytes throws ArgumentNullException for a null string; no BOM is
            // written, so "AB" gives exactly two bytes.
            byte[] b = Encoding.UTF8.GetBytes(s);
            return b;
        }

        /// <summary>
        /// Converts a byte array to an UTF-8 encoded string.
        /// </summary>
        /// <param name="b">The byte array to convert.</param>
        /// <returns>The converted string.</returns>
        public static string ByteArrayToUtf8(byte[] b) {
            // Any decoding failure, including a null array, is turned into the literal text
            // "(null)" rather than an exception, so callers can log results without guarding.
            try {
                return Encoding.UTF8.GetString(b, 0, b.Length);
            }
            catch (System.Exception) {
                return "(null)";
            }
        }
    }
}
