/*
 * Declares fourteen numbered delegate types for hardware command responses. They cover port pins,
 * timer counts, pin levels and states, PWM, ADC, SPI and I2C transfers, register blocks, storage,
 * counters, sensors, the watchdog and sleep configuration. Every delegate has the same
 * two-parameter shape, the sending object followed by its response, so the response type alone
 * tells them apart and decides which one a handler method can be bound to.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Hardware;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Hardware {
	internal delegate void HardwareResponseHandler1(object sender, PortPinResponse e);
	internal delegate void HardwareResponseHandler2(object sender, TimerCountResponse e);
	internal delegate void HardwareResponseHandler3(object sender, PinLevelResponse e);
	internal delegate void HardwareResponseHandler4(object sender, PinStateResponse e);
	internal delegate void HardwareResponseHandler5(object sender, PwmResponse e);
	internal delegate void HardwareResponseHandler6(object sender, AdcResponse e);
	internal delegate void HardwareResponseHandler7(object sender, SpiTransferResponse e);
	internal delegate void HardwareResponseHandler8(object sender, I2cResponse e);
	internal delegate void HardwareResponseHandler9(object sender, RegisterBlockResponse e);
	internal delegate void HardwareResponseHandler10(object sender, StorageResponse e);
	internal delegate void HardwareResponseHandler11(object sender, CounterResponse e);
	internal delegate void HardwareResponseHandler12(object sender, SensorResponse e);
	internal delegate void HardwareResponseHandler13(object sender, WatchdogResponse e);
	internal delegate void HardwareResponseHandler14(object sender, SleepConfigResponse e);
}
