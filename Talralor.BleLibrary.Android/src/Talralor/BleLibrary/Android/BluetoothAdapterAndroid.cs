/*
 * Declares the scan modes a caller can choose, and an internal channel contract for sending bytes
 * or text, checking readiness, closing and querying services.
 */
using Talralor.BleLibrary;

namespace Talralor.BleLibrary.Android
{
    /// <summary>
    /// Values are set explicitly, so reordering members keeps their numbers; Opportunistic is the
    /// only negative one.
    /// </summary>
    public enum ScanMode
    {
        Balanced = 1,
        LowLatency = 2,
        LowPower = 0,
        Opportunistic = -1,
    }

    internal interface IDataChannel
    {
        void Send(byte[] data);

        void Send(string text);

        bool IsReady();

        void Close();

        bool HasService(Uuid uuid);
    }
}
