/*
 * Exposes only a read-only name for a firmware file.
 */
namespace Talralor.BleLibrary.Service.DFU
{
    public interface IDfuFile
    {
        string Name { get; }
    }
}
