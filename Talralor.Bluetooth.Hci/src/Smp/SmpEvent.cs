/*
 * Base for SMP events tied to a connection. The first parameter byte is read as the SMP code, and
 * the next parameterTotalLength - 1 bytes are copied into Payload. Subclasses run this constructor
 * first and then read their own fields from parameterOffset + 1, so they parse the same bytes
 * Payload holds. GetEventInfo shows handle, code and payload in hex.
 */
using Talralor.Bluetooth.Core.Smp;
using Talralor.Bluetooth.Hci.Common;

using System;
using System.Text;

namespace Talralor.Bluetooth.Hci.Smp {
	/// <summary>
	/// SMP event.
	/// </summary>
	public class SmpEvent : ConnectionEvent {
		private readonly SmpCode code;
		private readonly byte[] payload;

		internal SmpEvent(BleEventId id, UInt16 handle, byte[] parameterData, Int32 parameterOffset, Int32 parameterTotalLength)
			: base (id, handle) {
			this.code = (SmpCode)parameterData[parameterOffset];
			// parameterTotalLength includes the code byte: 17 gives a 16-byte payload, while 0
			// gives a negative size and throws OverflowException.
			this.payload = new byte[parameterTotalLength - 1];
			Array.Copy(parameterData, parameterOffset + 1, this.Payload, 0, this.Payload.Length);
		}

		/// <summary>
		/// SMP PDU code
		/// </summary>
		public SmpCode SmpCode {
			get { return this.code; }
		}

		/// <summary>
		/// SMP PDU payload
		/// </summary>
		public byte[] Payload {
			get { return this.payload; }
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
			info.Append(String.Format("SmpCode:{0}", this.SmpCode));
			if (info.Length > 0)
				info.Append(", ");
			info.Append("Payload:0x" + DotNETLibrary.Utility.BinaryString.ToString(this.Payload));
			return info.ToString();
		}
	}
}
