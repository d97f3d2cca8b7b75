/*
 * Declares seven delegate types for system events: boot, debug output, status, errors, timeouts,
 * heartbeats and clock sync. Each takes the sending object and a typed argument;
 * ScriptFailureEventHandler is declared with a TimeoutEvent and ProtocolErrorEventHandler with a
 * ClockSyncEvent.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.System;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.System;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.System {
	internal delegate void BootEventHandler(object sender, BootEvent e);
	internal delegate void SystemEventHandler2(object sender, DebugOutputEvent e);
	internal delegate void SystemEventHandler3(object sender, SystemStatusEvent e);
	internal delegate void SystemEventHandler4(object sender, ErrorEvent e);
	internal delegate void ScriptFailureEventHandler(object sender, TimeoutEvent e);
	internal delegate void SystemEventHandler6(object sender, HeartbeatEvent e);
	internal delegate void ProtocolErrorEventHandler(object sender, ClockSyncEvent e);
}
