/*
 * Defines three delegate signatures for attribute events: a changed value, a user request and a
 * status report, each delivered with the sending object and a typed argument.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Attributes;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Attributes;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Attributes {
	internal delegate void AttributeEventHandler1(object sender, AttributeChangedEvent e);
	internal delegate void AttributeEventHandler2(object sender, AttributeUserRequestEvent e);
	internal delegate void AttributeEventHandler3(object sender, AttributeStatusEvent e);
}
