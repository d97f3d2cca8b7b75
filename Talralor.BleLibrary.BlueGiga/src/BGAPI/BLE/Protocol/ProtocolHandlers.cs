/*
 * Declares the packet callback delegates and two on/off enums for the protocol layer.
 * PacketReceivedHandler is declared with a CommandPacket and PacketSentHandler with a
 * ResponsePacket, so a subscriber's second parameter must use those types.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.ATTClient;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Attributes;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Flash;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.GAP;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Hardware;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.SM;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.System;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Protocol {
	internal delegate void PacketReceivedHandler(object sender, CommandPacket e);
	/// <summary>
	/// Int-backed two-state flag; Off is zero, so a default-initialised field reads as Off.
	/// </summary>
	internal enum ProtocolFlagA : int {
		Off = 0,
		On = 1
    }
	internal delegate void PacketSentHandler(object sender, ResponsePacket e);
	/// <summary>
	/// Same shape as ProtocolFlagA, with Inactive as the zero default.
	/// </summary>
	internal enum ProtocolFlagB : int {
		Inactive = 0,
		Active = 1
    }
}
