using Talralor.Bluetooth.Connectivity.S132v5;
using Talralor.Bluetooth.Connectivity.S132v5.Gap;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Connectivity.S132v5.Gatts;
using Talralor.Bluetooth.Connectivity.S132v5.Cryptography.Ecc;

namespace Talralor.Bluetooth.Connectivity.S132v5
{
    /// <summary>
    /// Represents an object that can be encoded.
    /// </summary>
    public interface IEncodable
    {
        /// <summary>
        /// Encodes this object.
        /// </summary>
        /// <returns>An instance of the <see cref="DataBlock"/> class that represents the encoded object.</returns>
        DataBlock Encode();
    }
}
