using Talralor.Bluetooth.Connectivity.S132v5.Cryptography.Ecc;

namespace Talralor.Bluetooth.Connectivity.S132v5.Cryptography.Ecc
{
    /// <summary>
    /// Describes a NIST elliptic curve.
    /// </summary>
    public interface ICurve
    {
        /// <summary>
        /// Gets the bit-length of the modulus used by this elliptic curve.
        /// </summary>
        int BitCount { get; }

        /// <summary>
        /// Gets the number of supported word-sizes supported by this elliptic curve.
        /// </summary>
        int WordCount { get; }

        /// <summary>
        /// Gets the P parameter of this elliptic curve.
        /// </summary>
        uint[] P { get; }

        /// <summary>
        /// Gets the N parameter of this elliptic curve.
        /// </summary>
        uint[] N { get; }

        /// <summary>
        /// Gets the G parameter of this elliptic curve.
        /// </summary>
        uint[] G { get; }

        /// <summary>
        /// Gets the B parameter of this elliptic curve.
        /// </summary>
        uint[] B { get; }

        /// <summary>
        /// Computes the result of the modulus operation on a given product using this elliptic curve.
        /// </summary>
        /// <param name="result">The reduced result of the modulus operation.</param>
        /// <param name="product">The product that is to be subjected to the modulus operation.</param>
        /// <param name="mod">The modulus that is applied.</param>
        /// <param name="wordCount">The number of words in the input registers.</param>
        void Mmod(uint[] result, uint[] product, uint[] mod, int wordCount);
    }
}
