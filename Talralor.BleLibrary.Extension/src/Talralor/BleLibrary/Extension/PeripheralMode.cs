/*
 * Lists the three modes a peripheral can be set to.
 */
namespace Talralor.BleLibrary.Extension
{
    public enum PeripheralMode
    {
        Inactive,
        Active,
        Manual
    }
}
