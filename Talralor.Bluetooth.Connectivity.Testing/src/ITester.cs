namespace Talralor.Bluetooth.Connectivity.Testing
{
    /// <summary>
    ///     The commands of a radio tester that its users (the Attenuator, LinkTest and PowerMeter
    ///     applications) call; implemented by <see cref="Tester" />.
    /// </summary>
    public interface ITester
    {
        /// <summary>
        ///     Invoke the Default command.
        /// </summary>
        void Default();

        /// <summary>
        ///     Request that the device enter a specific radio mode.
        /// </summary>
        void SetRfMode(RfMode mode);

        /// <summary>
        ///     Apply an attenuation at the radio and report the effective attenuation.
        /// </summary>
        void SetRfAttenuation(int attenuation, out int effectiveAttenuation);

        /// <summary>
        ///     Read the power level at the radio.
        /// </summary>
        short ReadRfPower();
    }
}
