/*
 * Declares two GAP event delegates: ScanResponseEventHandler delivers an AdvertisementEvent and
 * GapEventHandler2 a DiscoveryModeEvent, each alongside the object that raised it.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.GAP;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.GAP;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.GAP {
	internal delegate void ScanResponseEventHandler(object sender, AdvertisementEvent e);
	internal delegate void GapEventHandler2(object sender, DiscoveryModeEvent e);
}
