/*
 * Declares five numbered delegate types for attribute command responses: read, write, set, value
 * and update. Each takes the sender and its response object, so handlers differ only in the
 * response type they accept.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Attributes;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Attributes {
	internal delegate void AttributesResponseHandler1(object sender, AttributeReadResponse e);
	internal delegate void AttributesResponseHandler2(object sender, AttributeWriteResponse e);
	internal delegate void AttributesResponseHandler3(object sender, AttributeSetResponse e);
	internal delegate void AttributesResponseHandler4(object sender, AttributeValueResponse e);
	internal delegate void AttributesResponseHandler5(object sender, AttributeUpdateResponse e);
}
