/*
 * Declares nine delegate types for connection command responses, each passing the sender and one
 * response object. The parameter type is what distinguishes them: DisconnectResponseHandler takes
 * a ConnectionInfoResponse and ConnectionUpdateResponseHandler a ChannelMapResponse, while
 * ConnectionResponseHandler4 takes the DisconnectResponse and ConnectionResponseHandler7 the
 * UpdateResponse.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Connection;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Connection {
	internal delegate void DisconnectResponseHandler(object sender, ConnectionInfoResponse e);
	internal delegate void GetRssiResponseHandler(object sender, RssiResponse e);
	internal delegate void ConnectionUpdateResponseHandler(object sender, ChannelMapResponse e);
	internal delegate void ConnectionResponseHandler4(object sender, DisconnectResponse e);
	internal delegate void ConnectionResponseHandler5(object sender, EncryptResponse e);
	internal delegate void ConnectionResponseHandler6(object sender, ReadChannelMapResponse e);
	internal delegate void ConnectionResponseHandler7(object sender, UpdateResponse e);
	internal delegate void ConnectionResponseHandler8(object sender, ReadParamResponse e);
	internal delegate void ConnectionResponseHandler9(object sender, ParamsResponse e);
}
