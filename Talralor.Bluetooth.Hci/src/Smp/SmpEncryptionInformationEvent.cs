/*
 * Parses an SMP encryption information PDU. The 16 bytes after the code byte become the long term
 * key, which GetEventInfo prints in hex after the connection handle. The base constructor has
 * already copied the same bytes into Payload, so Ltk is a separate array.
 */
using Talralor.Bluetooth.Core.Smp;

using System;
using System.Text;

namespace Talralor.Bluetooth.Hci.Smp {
	/// <summary>
	/// Encryption information event
	/// </summary>
	public class SmpEncryptionInformationEvent : SmpEvent {

		private byte[] ltk;

		internal SmpEncryptionInformationEvent(BleEventId id, UInt16 handle, byte[] parameterData, Int32 parameterOffset, Int32 parameterTotalLength)
			: base(id, handle, parameterData, parameterOffset, parameterTotalLength) {

			ltk = new byte[16];
			// Needs at least 17 bytes from parameterOffset; fewer make Array.Copy throw
			// ArgumentException.
			Array.Copy(parameterData, parameterOffset + 1, Ltk, 0, 16);
		}

		/// <summary>
		/// The long term key.
		/// </summary>
		public byte[] Ltk {
			get { return ltk; }
			// Replaces the array outright; GetEventInfo prints whatever is set here.
			set { ltk = value; }
		}

		/// <summary>
		/// Gets parameter information
		/// </summary>
		/// <returns>Parameter informaiton</returns>
		protected override string GetEventInfo() {
			var info = new StringBuilder();
			info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
			if (info.Length > 0) { info.Append(", "); }
			info.AppendFormat("LTK:0x{0}", Talralor.DotNETLibrary.Utility.BinaryString.ToString(Ltk));
			return info.ToString();
		}

	}
}
