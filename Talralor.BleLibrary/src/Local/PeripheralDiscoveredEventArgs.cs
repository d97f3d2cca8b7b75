using System;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Local
{
	/// <summary>
	/// Event arguments for a peripheral seen while scanning; ICentral.CreatePeripheral builds the
	/// peripheral from them.
	/// </summary>
	public class PeripheralDiscoveredEventArgs : EventArgs
	{
		/// <summary>
		/// The UUID that identifies the peripheral at this central.
		/// </summary>
		public Uuid Uuid { get; private set; }

		/// <summary>
		/// The Bluetooth address of the peripheral.
		/// </summary>
		public BluetoothAddress Address { get; private set; }

		/// <summary>
		/// The received signal strength in dBm.
		/// </summary>
		public int Rssi { get; private set; }

		/// <summary>
		/// The decoded advertising data.
		/// </summary>
		public AdvertiseInfoList AdvertiseInfoList { get; private set; }

		/// <summary>
		/// True if the advertisement allows a connection.
		/// </summary>
		public bool IsConnectable { get; private set; }

		/// <summary>
		/// The advertised name (complete name before shortened name), or null if none is
		/// advertised.
		/// </summary>
		public string Name
		{
			get { return AdvertiseInfoList?.GetName(); }
		}

		/// <summary>
		/// Create a peripheral discovered event arguments instance.
		/// </summary>
		public PeripheralDiscoveredEventArgs(Uuid uuid, BluetoothAddress address, int rssi, AdvertiseInfoList advertiseInfoList, bool isConnectable)
		{
			Uuid = uuid;
			Address = address;
			Rssi = rssi;
			AdvertiseInfoList = advertiseInfoList;
			IsConnectable = isConnectable;
		}
	}
}
