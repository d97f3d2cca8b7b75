/*
 * Parses an SMP pairing public key PDU. The 64 bytes after the code byte become PublicKey, a
 * separate copy from the base Payload. GetEventInfo prints only the key in hex, without the
 * connection handle.
 */
using Talralor.Bluetooth.Core.Smp;

using System;
using System.Text;

namespace Talralor.Bluetooth.Hci.Smp {
	public class SmpPairingPublicKeyEvent : SmpEvent {
		private byte[] publicKey;

		internal SmpPairingPublicKeyEvent(BleEventId id, UInt16 handle, byte[] parameterData, Int32 parameterOffset, Int32 parameterTotalLength)
			: base(id, handle, parameterData, parameterOffset, parameterTotalLength) 
		{
			PublicKey = new byte[64];
			// The copy length follows the 64-byte array, so 65 bytes are needed from
			// parameterOffset.
			Array.Copy(parameterData, parameterOffset + 1, PublicKey, 0, PublicKey.Length);
		}

		public byte[] PublicKey {
			get { return publicKey; }
			set { publicKey = value; }
		}

		/// <summary>
		/// Gets parameter information
		/// </summary>
		/// <returns>Parameter informaiton</returns>
		protected override string GetEventInfo() {
			StringBuilder info = new StringBuilder();
			info.AppendFormat("Public Key:0x" + DotNETLibrary.Utility.BinaryString.ToString(PublicKey));
			return info.ToString();
		}
	}
}
