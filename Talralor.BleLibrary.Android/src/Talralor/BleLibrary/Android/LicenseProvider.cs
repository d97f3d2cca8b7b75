using Talralor.BleLibrary;

namespace Talralor.BleLibrary.Android
{
    /// <summary>
    /// The licence checks of the Android back end. They answer through the BLE library's
    /// KeyManager: the library counts as unlocked only while KeyManager hands out the salt of a
    /// verified session key. Its CryptographyManager verifies no key, so here every check refuses
    /// with a <see cref="KeyExpiredException"/> and no service passes the limitation.
    /// </summary>
    internal static class LicenseProvider
    {
        private static readonly Validator validator = new Validator();

        internal static Validator GetValidator()
        {
            return validator;
        }

        internal sealed class Validator
        {
            /// <summary>
            /// Throws KeyExpiredException while the library is not unlocked.
            /// </summary>
            internal void Validate()
            {
                byte[] salt = KeyManager.Salt;
            }

            /// <summary>
            /// The check of every peripheral operation.
            /// </summary>
            internal void CheckActivation()
            {
                Validate();
            }

            /// <summary>
            /// The check of scanning with a filter and of the connection priority update.
            /// </summary>
            internal void styb()
            {
                Validate();
            }

            /// <summary>
            /// A service may be used only while the library is unlocked.
            /// </summary>
            internal bool IsLimitationAccepted(Uuid uuid)
            {
                try
                {
                    Validate();
                    return true;
                }
                catch (KeyExpiredException)
                {
                    return false;
                }
            }
        }
    }
}
