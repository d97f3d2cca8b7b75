/*
 * Abstracts a BLE link: byte or text writes, connection checks, disconnecting, characteristic
 * lookup.
 */
using Talralor.BleLibrary.BlueGiga;

namespace Talralor.BleLibrary.BlueGiga {
	internal interface IBleConnection {
		void Write(byte[] data);
		void Write(string text);
		bool IsConnected();
		void Disconnect();
		bool HasCharacteristic(Uuid uuid);
	}
}
