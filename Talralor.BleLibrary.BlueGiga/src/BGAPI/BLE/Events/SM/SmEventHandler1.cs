using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.SM;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.SM;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.SM {
	internal delegate void SmEventHandler1(object sender, PairingRequestEvent e);
	internal delegate void SmEventHandler2(object sender, PasskeyRequestEvent e);
	internal delegate void SmEventHandler3(object sender, PasskeyDisplayEvent e);
	internal delegate void SmEventHandler4(object sender, EncryptionChangedEvent e);
	internal delegate void SmEventHandler5(object sender, BondingResultEvent e);
}
