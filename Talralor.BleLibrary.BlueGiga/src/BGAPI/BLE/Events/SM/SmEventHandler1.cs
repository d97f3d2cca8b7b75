/*
 * Declares five security manager event delegates, each taking the sender and one event object.
 * Pick them by parameter type: BondingFailEventHandler carries a PasskeyRequestEvent,
 * PasskeyRequestEventHandler an EncryptionChangedEvent and BondStatusEventHandler a
 * BondingResultEvent.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.SM;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.SM;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.SM {
	internal delegate void SmEventHandler1(object sender, PairingRequestEvent e);
	internal delegate void BondingFailEventHandler(object sender, PasskeyRequestEvent e);
	internal delegate void PasskeyDisplayEventHandler(object sender, PasskeyDisplayEvent e);
	internal delegate void PasskeyRequestEventHandler(object sender, EncryptionChangedEvent e);
	internal delegate void BondStatusEventHandler(object sender, BondingResultEvent e);
}
