/*
 * Declares eight numbered delegate types for flash command responses covering erase, start, stop,
 * read, size, status, info and data. Each receives the sending object and its response, so the
 * response type alone decides which delegate a handler method can bind to.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Flash;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Flash {
	internal delegate void FlashResponseHandler1(object sender, FlashEraseResponse e);
	internal delegate void FlashResponseHandler2(object sender, FlashStartResponse e);
	internal delegate void FlashResponseHandler3(object sender, FlashStopResponse e);
	internal delegate void FlashResponseHandler4(object sender, FlashReadResponse e);
	internal delegate void FlashResponseHandler5(object sender, FlashSizeResponse e);
	internal delegate void FlashResponseHandler6(object sender, FlashStatusResponse e);
	internal delegate void FlashResponseHandler7(object sender, FlashInfoResponse e);
	internal delegate void FlashResponseHandler8(object sender, FlashDataResponse e);
}
