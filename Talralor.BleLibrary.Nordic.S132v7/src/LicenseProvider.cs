using Talralor.Bluetooth.Connectivity.S132v7;

namespace Talralor.BleLibrary.Nordic.S132v7
{
    /// <summary>
    /// The licence check of the characteristic and descriptor operations: it answers through the
    /// S132v7 driver's validator (015), the licence code of this product line.
    /// </summary>
    internal static class LicenseProvider
    {
        internal static IKeyValidator GetValidator()
        {
            return KeyValidatorProvider.GetValidator();
        }
    }

    /// <summary>
    /// The licence check of the scans: it answers through the S132v7 driver's validator (015).
    /// </summary>
    internal static class UsageValidator
    {
        internal static IKeyValidator GetInstance()
        {
            return KeyValidatorProvider.GetValidator();
        }
    }
}
