namespace Talralor.BleLibrary.BlueGiga
{
    /// <summary>
    /// Licence check of the BlueGiga back end. The key check of this line is not part of this
    /// source and the back end has no licence code of its own to answer through, so no key can
    /// be verified: unlocking is refused and CheckApi refuses every call with a
    /// <see cref="KeyExpiredException"/>.
    /// </summary>
    internal static class KeyValidatorProvider
    {
        private static readonly KeyValidator Validator = new KeyValidator();

        internal static KeyValidator GetValidator()
        {
            return Validator;
        }

        internal sealed class KeyValidator
        {
            private const string RefusedMessage = "No valid licence key: no key check is available to verify one.";

            /// <summary>
            /// Refuses the key: it cannot be verified.
            /// </summary>
            internal void UnlockFromText(string key)
            {
                throw new KeyExpiredException(RefusedMessage);
            }

            /// <summary>
            /// Refuses: the API is not unlocked.
            /// </summary>
            internal void CheckApi()
            {
                throw new KeyExpiredException(RefusedMessage);
            }
        }
    }
}
