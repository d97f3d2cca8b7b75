/*
 * Values are unit lengths in microseconds, e.g. Unit_1_25ms = 1250.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
    public enum Timeunit
    {
        Unit_0_625ms = 625,
        Unit_1_25ms = 1250,
        Unit_10ms = 10000,
    }
}
