using System;

namespace Talralor.Bluetooth.DirectTestMode
{
    /// <summary>
    /// A device spoken to with the 16-bit command words of the two-wire UART test interface (Core, Vol 6, Part F, 3.3):
    /// bits 15-14 command (0 setup, 1 receiver test, 2 transmitter test, 3 test end), bits 13-8 frequency or control,
    /// bits 7-2 length or parameter, bits 1-0 packet type. Each command is answered by one event word: a status event
    /// (bit 15 clear, bit 0 set on error) or, for test end, a packet report (bit 15 set, bits 14-0 the count).
    /// </summary>
    internal abstract class TwoWireDevice : IDevice
    {
        private const int CommandSetup = 0;
        private const int CommandReceiverTest = 1;
        private const int CommandTransmitterTest = 2;
        private const int CommandTestEnd = 3;

        private const int ControlReset = 0;
        private const int ControlLengthUpperBits = 1;
        private const int ControlPhy = 2;
        private const int ControlModulationIndex = 3;

        private const ushort EventPacketReport = 0x8000;

        /// <summary>
        /// Sends one command word and returns the device's event word.
        /// </summary>
        protected abstract ushort Command(ushort command);

        public void Reset()
        {
            Setup(ControlReset, 0);
        }

        public void ReceiverTest(int channel, int length, BitPattern pattern, Phy phy)
        {
            Prepare(length, phy);
            // the packet type field carries no payload to receive
            Status(Command(Word(CommandReceiverTest, channel, length & 0x3F, 0)));
        }

        public void TransmitterTest(int channel, int length, BitPattern pattern, Phy phy)
        {
            Prepare(length, phy);
            Status(Command(Word(CommandTransmitterTest, channel, length & 0x3F, PacketType(pattern))));
        }

        public int TestEnd()
        {
            var report = Command(Word(CommandTestEnd, 0, 0, 0));
            if ((report & EventPacketReport) == 0)
            {
                throw new InvalidOperationException(string.Format("Test end answered with status event 0x{0:X4}", report));
            }
            return report & 0x7FFF;
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Sends a status-answered command word.
        /// </summary>
        protected void Status(ushort answer)
        {
            if ((answer & EventPacketReport) != 0 || (answer & 0x0001) != 0)
            {
                throw new InvalidOperationException(string.Format("DTM command failed with event 0x{0:X4}", answer));
            }
        }

        protected static ushort Word(int command, int frequency, int length, int packetType)
        {
            return (ushort)((command << 14) | ((frequency & 0x3F) << 8) | ((length & 0x3F) << 2) | (packetType & 0x03));
        }

        /// <summary>
        /// The setup commands before every test, so that it runs with its own values and not the previous test's:
        /// the length's upper bits, the PHY and the modulation index.
        /// </summary>
        private void Prepare(int length, Phy phy)
        {
            Setup(ControlLengthUpperBits, length >> 6);
            Setup(ControlPhy, phy == Phy.Phy2mStable ? (int)Phy.Phy2M : (int)phy);
            Setup(ControlModulationIndex, phy == Phy.Phy2mStable ? 1 : 0);
        }

        private void Setup(int control, int parameter)
        {
            Status(Command(Word(CommandSetup, control, parameter, 0)));
        }

        /// <summary>
        /// The two-bit packet type: the first three payload codes, and 11 for the all-ones payload of the uncoded PHYs.
        /// </summary>
        private static int PacketType(BitPattern pattern)
        {
            if (pattern == BitPattern.Ones8)
            {
                return 3;
            }
            if ((int)pattern > 3)
            {
                throw new ArgumentOutOfRangeException(nameof(pattern), pattern, "The two-wire test interface does not carry this payload");
            }
            return (int)pattern;
        }
    }
}
