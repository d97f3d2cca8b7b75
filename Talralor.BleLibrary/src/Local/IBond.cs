/*
 * Read-only bond record: MITM and LESC flags, key size, title and details.
 */
namespace Talralor.BleLibrary.Local
{
    public interface IBond
    {
        bool Mitm { get; }

        bool Lesc { get; }

        int KeySize { get; }

        string Title { get; }

        string Details { get; }
    }
}
