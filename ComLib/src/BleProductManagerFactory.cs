using System;
using System.Security.Cryptography;
using ComLib.Mock;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Local;

namespace ComLib
{
    /// <summary>
    /// Hands out the product manager: over the BLE central given to <see cref="Init"/>, once the caller
    /// has proven its licence with the unlock secret, or the simulated products in simulation mode.
    /// </summary>
    public static class BleProductManagerFactory
    {
        private static ICentral central;

        /// <summary>
        /// Set once an unlock secret has passed <see cref="CheckUnlockSecret"/>; a product manager over a real
        /// central is only built after that, by whichever caller (see <see cref="BleProductManager"/>).
        /// </summary>
        internal static bool IsUnlocked { get; set; }

        /// <summary>
        /// True: <see cref="Create"/> hands out simulated products (<see cref="MockBleProductManager"/>).
        /// </summary>
        public static bool IsSimulation { get; set; }

        /// <summary>
        /// Salt of this run, the IV under which the caller encrypts its secret into the unlock secret.
        /// </summary>
        public static byte[] Salt { get; } = RandomNumberGenerator.GetBytes(16);

        public static void Init(ICentral central)
        {
            BleProductManagerFactory.central = central ?? throw new ArgumentNullException(nameof(central));
        }

        public static IBleProductManager Create(byte[] secret)
        {
            if (IsSimulation)
                return new MockBleProductManager(3);
            CheckUnlockSecret(secret);
            IsUnlocked = true;
            return new BleProductManager(central);
        }

        /// <summary>
        /// Licence check. The unlock secret is the caller's secret encrypted (AES-CBC) under its key with
        /// <see cref="Salt"/> as IV; the key material it is checked against is not part of this source,
        /// so no secret can be verified and every one is refused.
        /// </summary>
        private static void CheckUnlockSecret(byte[] secret)
        {
            throw new KeyExpiredException("The unlock secret cannot be verified: the key material is not in this source.");
        }
    }
}
