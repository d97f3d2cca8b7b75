/*
 * Declares two system response delegates, one receiving a SystemInfoResponse and the other a
 * SystemResetResponse, each with the sender.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.System;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.System {
	internal delegate void SystemResponseHandler1(object sender, SystemInfoResponse e);
	internal delegate void SystemResponseHandler2(object sender, SystemResetResponse e);
}
