/*
 * Declares twelve delegate types for responses to ATT client commands, each receiving the sending
 * object and one typed response. Choose a delegate by its parameter type when wiring handlers:
 * ReadByTypeResponseHandler takes a FindInfoResponse, FindInformationResponseHandler a
 * ReadByTypeResponse, ReadLongResponseHandler a ReadMultipleResponse and
 * PrepareWriteResponseHandler an IndicateResponse.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.ATTClient;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.ATTClient {
	internal delegate void AttClientResponseHandler1(object sender, ReadResponse e);
	internal delegate void ReadByGroupTypeResponseHandler(object sender, WriteResponse e);
	internal delegate void ReadByTypeResponseHandler(object sender, FindInfoResponse e);
	internal delegate void FindInformationResponseHandler(object sender, ReadByTypeResponse e);
	internal delegate void ReadByHandleResponseHandler(object sender, ReadLongResponse e);
	internal delegate void AttributeWriteResponseHandler(object sender, PrepareWriteResponse e);
	internal delegate void WriteCommandResponseHandler(object sender, ExecuteWriteResponse e);
	internal delegate void AttClientResponseHandler8(object sender, ProcedureResponse e);
	internal delegate void ReadLongResponseHandler(object sender, ReadMultipleResponse e);
	internal delegate void PrepareWriteResponseHandler(object sender, IndicateResponse e);
	internal delegate void ExecuteWriteResponseHandler(object sender, NotifyResponse e);
	internal delegate void AttClientResponseHandler12(object sender, ValueResponse e);
}
