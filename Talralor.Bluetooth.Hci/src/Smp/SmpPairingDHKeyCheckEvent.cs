/*
 * Parses an SMP pairing DHKey check PDU. The 16 bytes after the code byte become CheckValue.
 * Unlike its sibling events, GetEventInfo prints only that value in hex, without the connection
 * handle.
 */
using Talralor.Bluetooth.Core.Smp;

using System;
using System.Text;

namespace Talralor.Bluetooth.Hci.Smp {
	public class SmpPairingDHKeyCheckEvent : SmpEvent {
		private byte[] checkValue;

		internal SmpPairingDHKeyCheckEvent(BleEventId id, UInt16 handle, byte[] parameterData, Int32 parameterOffset, Int32 parameterTotalLength)
			: base(id, handle, parameterData, parameterOffset, parameterTotalLength) 
		{
			CheckValue = new byte[16];
			// The copy length follows the array just allocated, so 17 bytes are needed from
			// parameterOffset.
			Array.Copy(parameterData, parameterOffset + 1, this.CheckValue, 0, this.CheckValue.Length);
		}

		public byte[] CheckValue {
			get { return checkValue; }
			set { checkValue = value; }
		}


		/// <summary>
		/// Gets parameter information
		/// </summary>
		/// <returns>Parameter informaiton</returns>
		protected override string GetEventInfo() {
			StringBuilder info = new StringBuilder();
			info.AppendFormat("Check Value:0x" + DotNETLibrary.Utility.BinaryString.ToString(this.CheckValue));
			return info.ToString();
		}
	}
}
