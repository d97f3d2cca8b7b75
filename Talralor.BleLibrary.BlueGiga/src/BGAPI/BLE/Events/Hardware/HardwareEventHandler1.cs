/*
 * Declares three delegate types for hardware events: port status, sleep state and analog readings.
 * Each has the usual sender-plus-argument shape, so handlers attach with ordinary event syntax.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Hardware;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Hardware;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Hardware {
	internal delegate void HardwareEventHandler1(object sender, PortStatusEvent e);
	internal delegate void HardwareEventHandler2(object sender, SleepStateEvent e);
	internal delegate void HardwareEventHandler3(object sender, AnalogReadingEvent e);
}
