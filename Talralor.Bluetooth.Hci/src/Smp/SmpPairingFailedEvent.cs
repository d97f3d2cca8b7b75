/*
 * Parses an SMP pairing failed PDU. The single byte after the code byte is cast to
 * SmpPairingFailedReason. GetEventInfo shows the connection handle plus the reason both by name
 * and as two hex digits.
 */
using System;
using System.Text;

using Talralor.Bluetooth.Core.Smp;

namespace Talralor.Bluetooth.Hci.Smp {
	public class SmpPairingFailedEvent : SmpEvent {

		private SmpPairingFailedReason reason;

		internal SmpPairingFailedEvent(BleEventId id, UInt16 handle, byte[] parameterData, Int32 parameterOffset, Int32 parameterTotalLength)
			: base(id, handle, parameterData, parameterOffset, parameterTotalLength) {
			// Any byte value is accepted; the cast does not check that the value is a defined
			// member.
			Reason = (SmpPairingFailedReason)parameterData[parameterOffset + 1];
		}

		public SmpPairingFailedReason Reason {
			get { return reason; }
			set { reason = value; }
		}

		/// <summary>
		/// Gets parameter information
		/// </summary>
		/// <returns>Parameter informaiton</returns>
		protected override string GetEventInfo() {
			StringBuilder info = new StringBuilder();
			info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
			if (info.Length > 0)
				info.Append(", ");
			// For an undefined value the name part falls back to the number, so byte 0x2A with no
			// matching member prints "Reason:42 (0x2A)".
			info.Append(String.Format("Reason:{0} (0x{1:X2})", this.Reason, (byte)this.Reason));

			return info.ToString();
		}
	}
}
