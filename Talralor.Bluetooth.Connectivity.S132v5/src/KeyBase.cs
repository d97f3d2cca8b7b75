namespace Talralor.Bluetooth.Connectivity.S132v5
{
    /// <summary>
    /// Base of the key verification of this library.
    /// </summary>
    internal abstract class KeyBase
    {
    }
}
