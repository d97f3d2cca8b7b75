/*
 * Three internal modes with the explicit values 0, 1 and 2, in declaration order.
 */
namespace Talralor.BleLibrary.BlueGiga.Remote
{
    internal enum RemoteMode
    {
        Primary = 0,
        Secondary = 1,
        Tertiary = 2,
    }
}
