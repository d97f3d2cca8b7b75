/*
 * Decides whether key handling is set up by decrypting a key blob with AES and checking its
 * expiration and platform text, storing the result in KeyHandlingInitialized. The string overload
 * of initForKey converts its input to bytes and passes them to the byte overload, which calls
 * Decrypt and then verifyKeyExpiration. IsContactSetupCompleted returns true once the flag is set,
 * or otherwise only within Margin seconds after the instance was constructed. checkContactSetup
 * turns a false result into an exception, and autoInitForKey can set the flag directly.
 */
using Talralor.Bluetooth.Connectivity.S132v5.L2cap;
using Talralor.Bluetooth.Connectivity.S132v5.Gatt;
using Talralor.Bluetooth.Core;
using Talralor.DotNETLibrary.Utility;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;

namespace Talralor.Bluetooth.Connectivity.S132v5
{
    class KeyVerification: KeyBase
    {
        internal static readonly string ExceptionMessageKeyExpirationVerificationFailed = "Verification of key expiration failed. You are kindly asked to contact support@vendor.example.";
        internal static readonly string ExceptionMessageKeyExpired = "Key is expired.";
        internal static readonly string ExceptionMessageKeyInvalid = "Key is invalid (encrypted key is available). You are kindly asked to contact support@vendor.example.";
        internal static readonly string ExceptionMessageKeyPlatformMismatch = "Key is valid but not for the current BNBlue device. You are kindly asked to contact support@vendor.example.";
        private static readonly byte[] InitializationVectorKeyVerification = new byte[] { 89, 43, 32, 121, 15, 187, 87, 67, 12, 123, 82, 134, 21, 23, 231, 34 };
        /// <summary>
        /// The array is 32 bytes long, so Aes treats it as a 256-bit key.
        /// </summary>
        private static readonly byte[] KeyVerificationKey = new byte[32];
        private bool keyHandlingInitialized;
        private string keyPlatform;
        private DateTime keyUtcExpirationTime;

        /// <summary>
        /// Length of the grace window after construction, in seconds.
        /// </summary>
        protected int Margin { get; private set; }

        internal bool KeyHandlingInitialized
        {
            get { return keyHandlingInitialized; }
            private set { keyHandlingInitialized = value; }
        }

        internal string KeyPlatform
        {
            get { return keyPlatform; }
            private set { keyPlatform = value; }
        }

        internal DateTime KeyUtcExpirationTime
        {
            get { return keyUtcExpirationTime; }
            private set { keyUtcExpirationTime = value; }
        }

        /// <summary>
        /// Seconds added to the Unix epoch by GetUnixTimestamp to get the instant the expiration
        /// time is compared against.
        /// </summary>
        private readonly long MinTimestamp = 1330747396;
        /// <summary>
        /// Captured once when the instance is created, and used as the start of the grace window.
        /// </summary>
        private readonly DateTime reference = DateTime.UtcNow;

        public KeyVerification()
        {
            // 1800 seconds gives a 30-minute window after construction.
            Margin = 1800;
        }

        public void checkContactSetup()
        {
            if (!IsContactSetupCompleted())
                throw new Exception(ExceptionMessageKeyExpirationVerificationFailed);
        }

        public void initForKey(string asset)
        {
            byte[] bytes;
            try
            {
                bytes = BinaryString.GetBytes(asset);
            }
            catch (Exception)
            {
                throw new KeyInvalidException(ExceptionMessageKeyInvalid);
            }
            initForKey(bytes);
        }

        public void initForKey(byte[] asset)
        {
            // Cleared first, so a failed attempt never leaves an earlier success in place.
            KeyHandlingInitialized = false;
            string key;
            try
            {
                key = Decrypt(asset, KeyVerificationKey, InitializationVectorKeyVerification);
            }
            catch (Exception)
            {
                throw new KeyInvalidException(ExceptionMessageKeyInvalid);
            }
            // Only KeyExpiredException reaches the caller; invalid-format and platform-mismatch
            // exceptions are swallowed and leave the flag false.
            try
            {
                verifyKeyExpiration(key);
                KeyHandlingInitialized = true;
            }
            catch (KeyExpiredException) {
                KeyHandlingInitialized = false;
                throw;
            }
            catch (Exception)
            {
                KeyHandlingInitialized = false;
            }
        }

        public void autoInitForKey(String vendorKey)
        {
            // Calling Equals on a null vendorKey throws NullReferenceException; any value other
            // than this exact literal leaves the flag unchanged.
            if (vendorKey.Equals("VENDOR_KEY_PLACEHOLDER"))
            {
                KeyHandlingInitialized = true;
            }
        }

        public bool IsContactSetupCompleted()
        {
            bool isContactSetupCompleted = (KeyHandlingInitialized);
            // If reference is 10:00:00 UTC, a call at 10:20 returns true and a call at 10:31
            // returns false. A clock earlier than reference also returns false.
            if (!isContactSetupCompleted)
            {
                DateTime time = DateTime.UtcNow;
                if (time >= reference)
                {
                    if (time <= reference.AddSeconds(Margin))
                    {
                        return true;
                    }
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        private void verifyKeyExpiration(string key)
        {
            string expiration = "Expiration";
            string[] dates = null;
            // Reset to MinValue so that a parse which does not complete is caught by the check
            // after the try block.
            this.keyUtcExpirationTime = DateTime.MinValue;
            try
            {
                Regex regex = new Regex(@"^Expiration Timestamp = (.*)$\n.*Platform = (.*).*$");
                Match match = regex.Match(key);
                // Line breaks are removed before splitting on '-', and empty pieces are dropped,
                // so "a-b--c" gives ["a","b","c"].
                dates = match.Groups["Expiration"].Value.Replace("\r\n", "").Replace("\n", "").Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                regex = new Regex(@"^(" + expiration + @")$");
                match = regex.Match(key);
                this.keyPlatform = match.Groups["Platform"].Value.Trim(new char[] { '\n', '\r' });
                regex = new Regex(@"^(" + expiration + @")$");
                match = regex.Match(key);
                this.keyUtcExpirationTime = DateTime.Parse(match.Groups["Expiration"].Value.Trim(new char[] { '\n', '\r' }));
            }
            catch (Exception)
            {
                // Any failure while parsing, such as DateTime.Parse on an empty group value, is
                // reported as an invalid key.
                throw new KeyInvalidException(ExceptionMessageKeyInvalid);
            }
            if (dates != null && !this.keyUtcExpirationTime.Equals(DateTime.MinValue) && this.keyPlatform != null)
            {
                // The key counts as expired when the fixed lower bound is later than its
                // expiration time.
                if (GetUnixTimestamp(MinTimestamp) > this.keyUtcExpirationTime)
                {
                    throw new KeyExpiredException(ExceptionMessageKeyExpired);
                }
            }
            else
            {
                throw new KeyInvalidException(ExceptionMessageKeyInvalid);
            }
            // The whole element "Expiration" must appear among the split pieces, or the key is
            // treated as belonging to another platform.
            if (!dates.Contains(expiration))
            {
                throw new KeyPlatformException(ExceptionMessageKeyPlatformMismatch);
            }
        }

        /// <summary>
        /// Uses AES in CBC mode with PKCS7 padding. A wrong key or corrupt input normally throws a
        /// CryptographicException during the padding check. StreamReader decodes the plaintext as
        /// UTF-8 unless a byte-order mark says otherwise.
        /// </summary>
        internal static string Decrypt(byte[] inputData, byte[] key, byte[] initializationVector)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = initializationVector;
                aes.Padding = PaddingMode.PKCS7;
                aes.Mode = CipherMode.CBC;
                using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                    using (MemoryStream ms = new MemoryStream(inputData))
                        using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                            using (StreamReader sr = new StreamReader(cs))
                                return sr.ReadToEnd();
            }
        }

        private static DateTime GetUnixTimestamp(long timestamp)
        {
            DateTime test = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // The epoch is converted to local time before the seconds are added. DateTime
            // comparison ignores Kind, so the later check compares raw ticks.
            test = test.ToLocalTime();
            test = test.AddSeconds(timestamp);
            return test;
        }
    }
}
