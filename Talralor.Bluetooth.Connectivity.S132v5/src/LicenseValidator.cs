namespace Talralor.Bluetooth.Connectivity.S132v5
{
    /// <summary>
    /// The licence state of this library: one KeyVerification per process, whose grace period
    /// counts from its construction; the event dispatch asks it before running handlers.
    /// </summary>
    internal sealed class LicenseValidator
    {
        private static readonly LicenseValidator instance = new LicenseValidator();

        private readonly KeyVerification keyVerification = new KeyVerification();

        internal static LicenseValidator GetInstance()
        {
            return instance;
        }

        internal KeyVerification KeyVerification
        {
            get { return keyVerification; }
        }

        internal bool HasValidLicense()
        {
            return keyVerification.IsContactSetupCompleted();
        }
    }
}
