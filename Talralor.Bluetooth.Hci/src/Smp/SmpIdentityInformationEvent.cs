/*
 * Parses an SMP identity information PDU. The 16 bytes after the code byte become the identity
 * resolving key, which GetEventInfo prints in hex after the connection handle. These bytes were
 * already copied into the base Payload, so Irk is a separate array.
 */
using Talralor.Bluetooth.Core.Smp;

using System;
using System.Text;

namespace Talralor.Bluetooth.Hci.Smp {
	/// <summary>
	/// Identity information event
	/// </summary>
	public class SmpIdentityInformationEvent : SmpEvent {

		private byte[] irk;

		internal SmpIdentityInformationEvent(BleEventId id, UInt16 handle, byte[] parameterData, Int32 parameterOffset, Int32 parameterTotalLength)
			: base(id, handle, parameterData, parameterOffset, parameterTotalLength) {

					irk = new byte[16];
					// Needs at least 17 bytes from parameterOffset; fewer make Array.Copy throw
					// ArgumentException.
					Array.Copy(parameterData, parameterOffset + 1, Irk, 0, 16);
		}

		/// <summary>
		/// The identity resolving key.
		/// </summary>
		public byte[] Irk {
			get { return irk; }
			// Replaces the array outright; GetEventInfo prints whatever is set here.
			set { irk = value; }
		}


		/// <summary>
		/// Gets parameter information
		/// </summary>
		/// <returns>Parameter informaiton</returns>
		protected override string GetEventInfo() {
			var info = new StringBuilder();
			info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
			if (info.Length > 0) { info.Append(", "); }
			info.AppendFormat("IRK:0x{0}", DotNETLibrary.Utility.BinaryString.ToString(Irk));
			return info.ToString();
		}
	}
}
