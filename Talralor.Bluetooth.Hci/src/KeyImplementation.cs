/*
 * Gates use of the library on a time window and an unlock flag. Unlock(string) turns text into
 * bytes and passes them to Unlock(byte[]), which decrypts them with Unwrap and checks the plain
 * text in verify. A successful check sets retryEnabled. IsSigned reads that flag together with the
 * creation time and retryCount, and VerifySetup throws when IsSigned is false. The flag, the
 * parsed platform text and the parsed date are per-instance state, written by Unlock, verify and
 * SetSerialNumber.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Text.RegularExpressions;

namespace Talralor.Bluetooth.Hci
{
    internal partial class KeyImplementation : IKeyImplementation
    {
        /// <summary>
        /// Message of the exception that VerifySetup throws.
        /// </summary>
        internal static readonly String key = AllocStr(61, 30, 48, 42, 59, 44, 51, 46, 36, 49, 30, 35, 49, 52, 46, 45, 32, 44, 54, 38, 41, 36, 45, 38, 63, 38, 51, 46, 38, 44, 40, 47, 51, 51, 25, 42, 39, 46, 47, 26, 36, 53, 42, 26, 49, 57, 59, 46, 63, 25, 59, 44, 57, 41, 40, 36, 39, 39, 59, 41, 41, 36, 62, 46, 51, 25, 58, 53, 57, 54, 25, 56, 40, 62, 42, 52, 50, 41, 26, 49, 52, 37, 59, 29, 24, 26, 53, 22, 13, 22, 26, 24, 30, 19, 29, 26, 35, 35, 37, 30, 19, 24, 25, 37, 18, 24, 35, 8);
        /// <summary>
        /// Message carried by the KeyExpiredException that verify raises.
        /// </summary>
        internal static readonly String warning = AllocStr(33, 53, 51, 44, 55, 51, 35, 53, 48, 33, 59, 57, 42, 53, 36, 26, 45, 58, 44, 38, 39, 26, 59, 57, 58, 57, 47, 58, 46);
        /// <summary>
        /// Message used for every KeyInvalidException: bad text, failed decryption or failed
        /// parsing.
        /// </summary>
        internal static readonly String warning2 = AllocStr(61, 51, 44, 40, 36, 45, 38, 26, 51, 40, 26, 38, 59, 46, 38, 26, 59, 46, 54, 58, 57, 55, 50, 49, 36, 57, 47, 26, 55, 46, 48, 56, 57, 47, 3, 36, 45, 50);
        internal static readonly String platformWarning;
        /// <summary>
        /// The AES key handed to Unwrap; 32 bytes is the AES-256 key size.
        /// </summary>
        private static readonly Byte[] k1 = new Byte[32];
        /// <summary>
        /// The IV handed to Unwrap; 16 bytes is one AES block.
        /// </summary>
        private static readonly Byte[] k2 = new Byte[16];
        private Boolean f = false;
        private String serial;
        private DateTime expiry;

        /// <summary>
        /// Length in seconds of the window after construction that IsSigned checks; set once in the
        /// constructor.
        /// </summary>
        protected int retryCount { get; private set; }
        internal Boolean retryEnabled { get { return f; } private set { f = value; } }
        /// <summary>
        /// Holds the trimmed platform group that verify pulls out of the decrypted key.
        /// </summary>
        internal String platformsAllowed { get { return serial; } private set { serial = value; } }
        /// <summary>
        /// Holds the date that verify parses from the decrypted key, compared against
        /// GetReferenceDate(retryPeriod).
        /// </summary>
        internal DateTime retryDelay { get { return expiry; } private set { expiry = value; } }

        /// <summary>
        /// Seconds added to the reference date in GetReferenceDate to get the moment the key's date
        /// must not be earlier than.
        /// </summary>
        private readonly long retryPeriod = KeyNumbers.Get(0);
        /// <summary>
        /// Start of the IsSigned window, taken when the instance is built, so the window runs from
        /// the first GetInstance call.
        /// </summary>
        private readonly DateTime softwareTime = DateTime.UtcNow;

        public KeyImplementation() {
            retryCount = KeyNumbers.Get(1);
        }

        public void VerifySetup() 
        {
            if (IsSigned() == false) {
                // Uses the stored message string, not the parameter of Unlock, which has the same
                // name.
                throw new Exception(key);
            }
        }   

        /// <summary>
        /// Any conversion failure becomes KeyInvalidException, so callers of either overload see
        /// the same exception type for unreadable input.
        /// </summary>
        public void Unlock(string key) {
            Byte[] b;
            try {
                b = Talralor.DotNETLibrary.Utility.BinaryString.GetBytes(key);
            }
            catch (Exception) {
                throw new KeyInvalidException(warning2);
            }
            Unlock(b);
        }

        public void Unlock(Byte[] key) 
        {
            // The flag is reset first, so an attempt that fails at any step leaves it in the
            // Get(2) state, not whatever a previous call set.
            retryEnabled = KeyNumbers.Get(2) != 0;
            String unwrap;
            try {
                unwrap = Unwrap(key, k1, k2);
            } 
            catch (Exception) {
                throw new KeyInvalidException(warning2);
            }

            try {
                verify(unwrap);
                retryEnabled = KeyNumbers.Get(3) != 0;
            }
            catch (KeyExpiredException) {
                retryEnabled = KeyNumbers.Get(2) != 0;
                throw;
            }
            catch (Exception) {
                retryEnabled = KeyNumbers.Get(2) != 0;
            }            
        }

        public void SetSerialNumber(String macAddress) {
            // Only an exact, case-sensitive match sets the flag. A mismatch leaves it unchanged,
            // and a null argument throws NullReferenceException.
            if (macAddress.Equals(KeyStrings.Get(10058))) {
                retryEnabled = KeyNumbers.Get(3) != 0;
            }
        }

        /// <summary>
        /// While the flag is set, the Get(3) test decides. Otherwise the current UTC time must lie
        /// inside softwareTime to softwareTime plus retryCount seconds. For example, if built at
        /// 10:00:00 with retryCount 60, then 10:00:30 is inside, while 10:01:01, or a clock set
        /// back to 09:59:59, falls outside and the Get(2) test is returned.
        /// </summary>
        public Boolean IsSigned() {
            if (retryEnabled) {
                return KeyNumbers.Get(3) != 0;
            }
            var time = DateTime.UtcNow;
            if (time < softwareTime || time > softwareTime.AddSeconds(retryCount)) {
                return KeyNumbers.Get(2) != 0;
            }
            return KeyNumbers.Get(3) != 0;
        }

        /// <summary>
        /// Three regular expressions each supply one named group. From the first, two substrings
        /// are removed and the rest is split into the list m. The second is trimmed into
        /// platformsAllowed. The third is trimmed and parsed into retryDelay. Then checks run in
        /// order: missing data, expiry, platform.
        /// </summary>
        private void verify(String key) {
            String lo = KeyStrings.Get(10155);
            String[] m = null;
            // Reset so that a date left from an earlier call cannot pass the check after the parse
            // block.
            retryDelay = DateTime.MinValue;

            try {
                Regex r = new Regex(KeyStrings.Get(10159));
                // A failed Match does not throw; its groups yield empty strings, so missing parts
                // show up later as a parse failure.
                Match t = r.Match(key);

                char[] separators = new char[KeyNumbers.Get(3)];
                separators[KeyNumbers.Get(2)] = (char)KeyNumbers.Get(4);
                m = t.Groups[KeyStrings.Get(10117)].Value.Replace(KeyStrings.Get(10130), "").Replace(KeyStrings.Get(10128), "").Split(separators, (StringSplitOptions)KeyNumbers.Get(3));

                Regex v = new Regex(KeyStrings.Get(10195));
                t = v.Match(key);

                char[] platformTrim = new char[KeyNumbers.Get(5)];
                platformTrim[KeyNumbers.Get(2)] = (char)KeyNumbers.Get(6);
                platformTrim[KeyNumbers.Get(3)] = (char)KeyNumbers.Get(7);
                platformsAllowed = t.Groups[KeyStrings.Get(10134)].Value.Trim(platformTrim);

                Regex u = new Regex(KeyStrings.Get(10223));
                t = u.Match(key);

                char[] dateTrim = new char[KeyNumbers.Get(5)];
                dateTrim[KeyNumbers.Get(2)] = (char)KeyNumbers.Get(6);
                dateTrim[KeyNumbers.Get(3)] = (char)KeyNumbers.Get(7);
                // DateTime.Parse follows the current culture; an empty or malformed group throws
                // FormatException, which becomes KeyInvalidException below.
                retryDelay = DateTime.Parse(t.Groups[KeyStrings.Get(10180)].Value.Trim(dateTrim));
            }
            catch (Exception) {
                throw new KeyInvalidException(warning2);
            }

            if (m == null || retryDelay == DateTime.MinValue) {
                throw new KeyInvalidException(warning2);
            }

            if (platformsAllowed == null) {
                throw new KeyInvalidException(warning2);
            }

            // Expiry is tested before the platform, so an expired key reports KeyExpiredException
            // even when its platform list would also fail.
            if (GetReferenceDate(retryPeriod) > retryDelay) {
                throw new KeyExpiredException(warning);
            }

            // Exact string membership in the split list: lo must equal one whole entry.
            if (m.Contains(lo) == false) {
                throw new KeyPlatformException(platformWarning);
            }
        }

        /// <summary>
        /// Sets key, IV, cipher mode and padding, then decrypts the bytes in a read-mode
        /// CryptoStream and reads the result as text with StreamReader's default encoding. A wrong
        /// key or bad padding normally throws CryptographicException, which Unlock turns into
        /// KeyInvalidException. The Aes object is disposed in finally even when decryption throws.
        /// </summary>
        internal static String Unwrap(byte[] key, byte[] k1, byte[] k2) {       
            Aes crypt = Aes.Create();
            try { 
                crypt.Key = k1;
                crypt.IV = k2;
                crypt.Mode = (CipherMode)KeyNumbers.Get(3);
                crypt.Padding = (PaddingMode)KeyNumbers.Get(5);

                using (var decrypt = crypt.CreateDecryptor(crypt.Key, crypt.IV))
                using (var ms = new MemoryStream(key))
                using (var cs = new CryptoStream(ms, decrypt, (CryptoStreamMode)KeyNumbers.Get(2)))
                using (var sr = new StreamReader(cs)) { return sr.ReadToEnd(); }
            }
            finally { 
                crypt.Dispose();
            }
        }

        /// <summary>
        /// Builds a fixed base date from stored numbers, adds the given seconds and converts the
        /// result to local time. DateTime comparison uses ticks only and ignores Kind, so the local
        /// result is compared directly with the parsed date.
        /// </summary>
        private static DateTime GetReferenceDate(Int64 seconds) {
            DateTime e = new DateTime(KeyNumbers.Get(8), KeyNumbers.Get(3), KeyNumbers.Get(3), KeyNumbers.Get(2), KeyNumbers.Get(2), KeyNumbers.Get(2), KeyNumbers.Get(2), (DateTimeKind)KeyNumbers.Get(3));
            DateTime p = e.AddSeconds(seconds);
            e = p.ToLocalTime();
            return e;
        }
    }
}
