#pragma warning disable 1591
namespace Talralor.Bluetooth.Connectivity.Testing
{
    /// <summary>
    /// Each mode has its own label in GetRfModeText, which throws for any value it does not list,
    /// so a new member here needs a matching case there.
    /// </summary>
    public enum RfMode
    {
        /// <summary>
        /// RF tests via Bluetooth LE.
        /// </summary>
        BleDirect,

        /// <summary>
        /// RF tests with RF signal attenuator via Bluetooth LE.
        /// </summary>
        BleAttenuated,

        /// <summary>
        /// RF tests via DTM cable to module under test.
        /// </summary>
        DtmDirect,

        /// <summary>
        /// RF tests with RF signal attenuator via DTM cable to module under test.
        /// </summary>
        DtmAttenuated,

        /// <summary>
        /// Measure output power with Power Meter.
        /// </summary>
        PowerMeterDirect,

        /// <summary>
        /// Measure output power with Power Meter with RF signal attenuator.
        /// </summary>
        PowerMeterAttenuated,

        /// <summary>
        /// Set variable attenuator to desired attenuation level.
        /// </summary>
        VariableAttenuator,
        TxCw = PowerMeterDirect, // the PowerMeter application's name for measuring the carrier with the Power Meter
    }
    #pragma warning restore 1591
}
