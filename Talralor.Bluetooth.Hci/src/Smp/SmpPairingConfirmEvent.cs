/*
 * Parses an SMP pairing confirm PDU. The 16 bytes after the code byte become ConfirmValue, a copy
 * separate from the base Payload. GetEventInfo prints the connection handle and the value in hex.
 */
using Talralor.Bluetooth.Core.Smp;

using System;
using System.Text;

namespace Talralor.Bluetooth.Hci.Smp {
	public class SmpPairingConfirmEvent : SmpEvent {

		private byte[] confirmValue;

		internal SmpPairingConfirmEvent(BleEventId id, UInt16 handle, byte[] parameterData, Int32 parameterOffset, Int32 parameterTotalLength)
			: base(id, handle, parameterData, parameterOffset, parameterTotalLength) {

			ConfirmValue = new byte[16];
			// Needs at least 17 bytes from parameterOffset; fewer make Array.Copy throw
			// ArgumentException.
			Array.Copy(parameterData, parameterOffset + 1, this.ConfirmValue, 0, 16);
		}


		public byte[] ConfirmValue {
			get { return this.confirmValue; }
			// Replaces the array outright; GetEventInfo prints whatever is set here.
			set { this.confirmValue = value; }
		}

		/// <summary>
		/// Gets parameter information
		/// </summary>
		/// <returns>Parameter informaiton</returns>
		protected override string GetEventInfo() {
			StringBuilder info = new StringBuilder();
			info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
			if (info.Length > 0) { info.Append(", "); }
			info.AppendFormat("Confirm Value:0x{0}", DotNETLibrary.Utility.BinaryString.ToString(this.ConfirmValue));
			return info.ToString();
		}
	}
}
