using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Hci.Common;

using System;
using System.Text;

namespace Talralor.Bluetooth.Hci.Smp {
	/// <summary>
	/// Identity address information: decodes the address that follows the SMP code byte.
	/// </summary>
	public class SmpIdentityAddressInformationEvent : SmpEvent {
		private BluetoothAddress bluetoothAddress;

		/// <summary>
		/// Create a SMP sent Identity Information event
		/// </summary>
		/// <param name="id">Event Id</param>
		/// <param name="handle">Connection handle</param>
		/// <param name="parameterData">Event parameter data</param>
		/// <param name="parameterOffset">Event parameter data offset</param>
		/// <param name="parameterTotalLength">Event parameter total length</param>
		internal SmpIdentityAddressInformationEvent(BleEventId id, UInt16 handle, byte[] parameterData, Int32 parameterOffset, Int32 parameterTotalLength)
			: base(id, handle, parameterData, parameterOffset, parameterTotalLength) {
			// Skips the code byte; since the parameter is passed by value, the caller's offset
			// does not change.
			parameterOffset = parameterOffset + 1;
			// The parser moves the local offset forward; the new position is not used afterwards.
			Address = BluetoothAddressCodec.Decode(parameterData, ref parameterOffset);
		}

		/// <summary>
		/// The BLE address.
		/// </summary>
		public BluetoothAddress Address {
			get { return bluetoothAddress; }
			set { bluetoothAddress = value; }
		}

		/// <summary>
		/// Gets parameter information
		/// </summary>
		/// <returns>Parameter informaiton</returns>
		protected override string GetEventInfo() {
			var info = new StringBuilder();
			info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
			if (info.Length > 0) { info.Append(", "); }
			// Throws NullReferenceException if Address has been set to null.
			info.AppendFormat("Address:{0}",  Address.ToString());
			return info.ToString();
		}
	}
}
