using System;

namespace Talralor.Bluetooth.DirectTestMode
{
    /// <summary>
    /// A device that runs the Bluetooth LE Direct Test Mode (Core, Vol 6, Part F).
    /// </summary>
    public interface IDevice : IDisposable
    {
        /// <summary>
        /// Resets the device's test state.
        /// </summary>
        void Reset();

        /// <summary>
        /// Starts a receiver test on a channel (0-39) for test packets of the given payload length, pattern and PHY.
        /// </summary>
        void ReceiverTest(int channel, int length, BitPattern pattern, Phy phy);

        /// <summary>
        /// Starts a transmitter test on a channel (0-39) with the given payload length, pattern and PHY.
        /// </summary>
        void TransmitterTest(int channel, int length, BitPattern pattern, Phy phy);

        /// <summary>
        /// Ends the running test and returns the number of packets received (0 after a transmitter test).
        /// </summary>
        int TestEnd();
    }

    /// <summary>
    /// A device whose test transmitter power can be set.
    /// </summary>
    public interface IDeviceTxPower
    {
        /// <summary>
        /// Sets the transmit power in dBm.
        /// </summary>
        void SetTxPower(int level);
    }

    /// <summary>
    /// A device with an RF attenuator in its test path.
    /// </summary>
    public interface IDeviceAttenuation
    {
        /// <summary>
        /// Sets the attenuation in dB; measured gets the attenuation the device reports as effective (0 when it reports none).
        /// </summary>
        void SetAttenuation(decimal attenuation, ref decimal measured);
    }
}
