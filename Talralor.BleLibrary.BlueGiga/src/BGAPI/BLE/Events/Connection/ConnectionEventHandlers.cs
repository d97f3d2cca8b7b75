/*
 * Declares five delegate types for connection events, each taking the sender and one connection
 * event object. Match them by argument type: DisconnectedEventHandler, for example, is declared
 * with a ConnectionUpdateEvent and ConnectionStatusEventHandler with a ConnectionEstablishedEvent.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Connection;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection {
	internal delegate void ConnectionStatusEventHandler(object sender, ConnectionEstablishedEvent e);
	internal delegate void ConnectionEventHandler2(object sender, ConnectionParametersEvent e);
	internal delegate void ConnectionEventHandler3(object sender, ConnectionDataEvent e);
	internal delegate void ConnectionEventHandler4(object sender, ConnectionPayloadEvent e);
	internal delegate void DisconnectedEventHandler(object sender, ConnectionUpdateEvent e);
}
