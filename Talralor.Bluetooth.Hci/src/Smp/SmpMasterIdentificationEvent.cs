/*
 * Parses an SMP master identification PDU into two arrays, EDIV and Rand. Both are copied again
 * from the bytes that follow the code byte, which the base constructor has also placed in Payload.
 * GetEventInfo prints the connection handle and both values in hex.
 */
using System;
using System.Text;

namespace Talralor.Bluetooth.Hci.Smp {
	public class SmpMasterIdentificationEvent : SmpEvent {

		private byte[] eDiv;
		private byte[] rand;

		internal SmpMasterIdentificationEvent(BleEventId id, UInt16 handle, byte[] parameterData, Int32 parameterOffset, Int32 parameterTotalLength)
			: base(id, handle, parameterData, parameterOffset, parameterTotalLength) {

			// The EDIV bytes begin right after the code byte.
			EDiv = new byte[2];
			//EDIV ( 2 octets), Rand ( 8 octets)
			Array.Copy(parameterData, parameterOffset + 1, this.EDiv, 0, 2);
			Rand = new byte[8];
			// Offset + 3 skips the code byte and the two EDIV bytes, so the PDU must provide 11
			// bytes from parameterOffset, or Array.Copy throws ArgumentException.
			Array.Copy(parameterData, parameterOffset + 3, this.Rand, 0, 8);
		}


		public byte[] EDiv {
			get { return eDiv; }
			set { eDiv = value; }
		}

		public byte[] Rand {
			get { return rand; }
			set { rand = value; }
		}

		/// <summary>
		/// Gets parameter information
		/// </summary>
		/// <returns>Parameter informaiton</returns>
		protected override string GetEventInfo() {
			var info = new StringBuilder();
			info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
			if (info.Length > 0) { info.Append(", "); }
			info.AppendFormat("EDIV:0x{0}", DotNETLibrary.Utility.BinaryString.ToString(EDiv));
			if (info.Length > 0) { info.Append(", "); }
			info.AppendFormat("Rand:0x{0}", DotNETLibrary.Utility.BinaryString.ToString(Rand));
			return info.ToString();
		}
	}
}
