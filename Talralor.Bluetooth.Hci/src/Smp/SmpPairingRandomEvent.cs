/*
 * Parses an SMP pairing random PDU. The 16 bytes after the code byte become RandomValue, a copy
 * separate from the base Payload. GetEventInfo prints the connection handle and the value in hex.
 */
using System;
using System.Text;

using Talralor.Bluetooth.Core.Smp;

namespace Talralor.Bluetooth.Hci.Smp {
	public class SmpPairingRandomEvent : SmpEvent {
		private byte[] randomValue;

		internal SmpPairingRandomEvent(BleEventId id, UInt16 handle, byte[] parameterData, Int32 parameterOffset, Int32 parameterTotalLength)
			: base(id, handle, parameterData, parameterOffset, parameterTotalLength) {

			RandomValue = new byte[16];
			// Needs at least 17 bytes from parameterOffset; fewer make Array.Copy throw
			// ArgumentException.
			Array.Copy(parameterData, parameterOffset + 1, this.RandomValue, 0, 16);
		}


		public byte[] RandomValue {
			get { return this.randomValue; }
			// Replaces the array outright; GetEventInfo prints whatever is set here.
			set { this.randomValue = value; }
		}

		/// <summary>
		/// Gets parameter information
		/// </summary>
		/// <returns>Parameter informaiton</returns>
		protected override string GetEventInfo() {
			StringBuilder info = new StringBuilder();
			info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
			if (info.Length > 0) { info.Append(", "); }
			info.AppendFormat("Random Value:0x{0}", DotNETLibrary.Utility.BinaryString.ToString(this.RandomValue));
			return info.ToString();
		}
	}
}
