/*
 * Implementers serialize themselves into a DataBlock when Encode is called.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
    public interface IEncodable
    {
        DataBlock Encode();
    }
}
