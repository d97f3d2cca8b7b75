using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.ATTClient;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.ATTClient {
	internal delegate void AttClientResponseHandler1(object sender, ReadResponse e);
	internal delegate void AttClientResponseHandler2(object sender, WriteResponse e);
	internal delegate void AttClientResponseHandler3(object sender, FindInfoResponse e);
	internal delegate void AttClientResponseHandler4(object sender, ReadByTypeResponse e);
	internal delegate void AttClientResponseHandler5(object sender, ReadLongResponse e);
	internal delegate void AttClientResponseHandler6(object sender, PrepareWriteResponse e);
	internal delegate void AttClientResponseHandler7(object sender, ExecuteWriteResponse e);
	internal delegate void AttClientResponseHandler8(object sender, ProcedureResponse e);
	internal delegate void AttClientResponseHandler9(object sender, ReadMultipleResponse e);
	internal delegate void AttClientResponseHandler10(object sender, IndicateResponse e);
	internal delegate void AttClientResponseHandler11(object sender, NotifyResponse e);
	internal delegate void AttClientResponseHandler12(object sender, ValueResponse e);
}
