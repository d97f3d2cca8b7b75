/*
 * Wraps the hardware error event, whose payload is a single byte read at the given offset and
 * exposed unchanged as HardwareCode.
 */
using System.Text;

namespace Talralor.Bluetooth.Hci.Common
{
    public class HardwareErrorEvent : BleEvent
    {
        readonly byte mHardwareCode;

        public byte HardwareCode
        {
            get { return this.mHardwareCode; }
        }

        internal HardwareErrorEvent(byte[] data, int offset, int length) :
            base(BleEventId.HardwareError)
        {
            mHardwareCode = data[offset++];
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Hardware Code:{0}", HardwareCode);
            return sb.ToString();
        }
    }
}
