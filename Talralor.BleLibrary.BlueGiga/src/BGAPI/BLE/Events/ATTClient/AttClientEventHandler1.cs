/*
 * Declares the delegate types for ATT client event callbacks; each of the seven takes the raising
 * object and one event argument. Pick a delegate by its parameter type rather than its name:
 * ProcedureCompletedEventHandler, for instance, carries a FindInformationFoundEvent and
 * GroupFoundEventHandler an AttributeReadEvent.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.ATTClient;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.ATTClient;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.ATTClient {
	internal delegate void AttClientEventHandler1(object sender, ProcedureCompletedEvent e);
	internal delegate void ProcedureCompletedEventHandler(object sender, FindInformationFoundEvent e);
	internal delegate void GroupFoundEventHandler(object sender, AttributeReadEvent e);
	internal delegate void AttClientEventHandler4(object sender, GroupFoundEvent e);
	internal delegate void FindInformationFoundEventHandler(object sender, AttributeNotificationEvent e);
	internal delegate void AttributeValueEventHandler(object sender, AttributeIndicationEvent e);
	internal delegate void AttClientEventHandler7(object sender, AttributeWriteEvent e);
}
