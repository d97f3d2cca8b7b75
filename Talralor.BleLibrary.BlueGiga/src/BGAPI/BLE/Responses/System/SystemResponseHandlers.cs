/*
 * Declares internal delegate types that each take a sender object plus one typed argument, the
 * shape .NET event handlers use. The types differ only in that argument, which fixes the payload a
 * handler receives.
 */
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.System
{
    using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses;

    /// <summary>
    /// This delegate and the next five take argument types named as responses.
    /// </summary>
    internal delegate void AddressGetResponseHandler(object sender, BluetoothAddressResponse e);

    internal delegate void SystemResponseHandler22(object sender, ClockResponse e);

    internal delegate void SystemResponseHandler3(object sender, UptimeResponse e);

    internal delegate void SystemResponseHandler4(object sender, ShutdownResponse e);

    internal delegate void SystemResponseHandler5(object sender, SleepResponse e);

    internal delegate void SystemResponseHandler6(object sender, TimestampResponse e);

    /// <summary>
    /// From here on, every delegate takes an event-args type instead of a response type.
    /// </summary>
    internal delegate void GetInfoResponseHandler(object sender, ConnectionParamsEventArgs e);

    internal delegate void SystemResponseHandler8(object sender, StatusDataEventArgs e);

    internal delegate void SystemResponseHandler9(object sender, CharacteristicDataEventArgs e);

    internal delegate void SystemResponseHandler10(object sender, PayloadEventArgs e);

    internal delegate void SystemResponseHandler11(object sender, SignalEventArgs e);

    internal delegate void SystemResponseHandler122(object sender, PairEventArgs e);

    internal delegate void SystemResponseHandler13(object sender, StatusEventArgs e);
}
