/*
 * Turns a received SMP pairing request into an event whose security parameters are parsed by
 * SecurityParameter. The base SmpEvent gets the same data, length and pairing code, and
 * GetEventInfo joins the handle with the parameter text.
 */
using System.Text;
using Talralor.Bluetooth.Hci.Common;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Smp
{
    public class SmpPairingRequestEvent : SmpEvent
    {
        private SecurityParameter mParams;

        public SecurityParameter Params
        {
            get { return mParams; }
            set { mParams = value; }
        }

        internal SmpPairingRequestEvent(BleEventId id, ushort connectionHandle, byte[] data, int length,
            int pairingCode)
            : base(id, connectionHandle, data, length, pairingCode)
        {
            // Parsing starts at offset length + 1 in data, so the buffer must extend past that
            // point.
            Params = new SecurityParameter(data, length + 1);
        }

        protected override string GetEventInfo()
        {
            var info = new StringBuilder();
            info.AppendFormat("Connection Handle:{0}", ConnectionHandle);

            // The handle text was just appended, so this test always passes and the separator is
            // always written.
            if (info.Length > 0)
            {
                info.Append(", ");
            }

            info.AppendFormat(Params.ToString());

            return info.ToString();
        }
    }
}
