/*
 * Declares the single delegate type through which flash data events reach subscribers, passing the
 * sender and a FlashDataEvent.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Flash;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Flash;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Flash {
	internal delegate void FlashEventHandler1(object sender, FlashDataEvent e);
}
