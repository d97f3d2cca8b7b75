using System.Security.Cryptography;

namespace Talralor.Bluetooth.Connectivity.S132v7.Cryptography.Ecc
{
    /// <summary>
    /// The NIST P-256 curve (secp256r1) of LE Secure Connections; the arithmetic is done by
    /// System.Security.Cryptography.
    /// </summary>
    public class CurveSecP256R1
    {
        public int BitCount
        {
            get { return 256; }
        }

        internal ECCurve Curve
        {
            get { return ECCurve.NamedCurves.nistP256; }
        }
    }
}
