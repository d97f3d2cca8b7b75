/*
 * Kinds of device address: public, the random forms, or unknown.
 */
namespace Talralor.BleLibrary.Remote
{
    public enum BluetoothAddressType
    {
        Public,
        RandomStatic,
        RandomNonResolvable,
        RandomResolvable,
        RandomUnknown,
        Unknown
    }
}
