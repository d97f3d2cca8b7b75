/*
 * Declares twelve delegate types for GAP command responses: discoverable and connectable modes,
 * scanning, scan data, connection start, advertising, privacy, connection interval, timeouts, bond
 * configuration, advertisement data and device name. Each takes the sender and one typed response.
 * ConnectDirectResponseHandler is declared with a ScanDataResponse, so bind handlers by parameter
 * type, not by name.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.GAP;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.GAP {
	internal delegate void GapResponseHandler1(object sender, DiscoverableResponse e);
	internal delegate void GapResponseHandler2(object sender, ConnectableResponse e);
	internal delegate void GapResponseHandler3(object sender, ScanResponse e);
	internal delegate void ConnectDirectResponseHandler(object sender, ScanDataResponse e);
	internal delegate void GapResponseHandler5(object sender, ConnectStartResponse e);
	internal delegate void GapResponseHandler6(object sender, AdvertisingResponse e);
	internal delegate void GapResponseHandler7(object sender, PrivacyResponse e);
	internal delegate void GapResponseHandler8(object sender, ConnectionIntervalResponse e);
	internal delegate void GapResponseHandler9(object sender, TimeoutResponse e);
	internal delegate void GapResponseHandler10(object sender, BondConfigResponse e);
	internal delegate void GapResponseHandler11(object sender, AdvertisementDataResponse e);
	internal delegate void GapResponseHandler12(object sender, DeviceNameResponse e);
}
