using System;

namespace Talralor.Bluetooth.DirectTestMode
{
    /// <summary>
    /// Packet error rate of a receiver test (Core, Vol 6, Part F, 4.1.6): a transmitter sends one test packet every
    /// I(L) = ceil((L + 249) / 625) * 625 us, L being the packet's air time in us.
    /// </summary>
    public static class PacketErrorRate
    {
        /// <summary>
        /// Returns the packet error rate in percent for a test of duration ms with payload length bytes on the PHY,
        /// in which received packets arrived.
        /// </summary>
        public static double Calculate(int duration, int length, int received, Phy phy)
        {
            double expected = duration * 1000.0 / PacketInterval(length, phy);
            if (expected <= 0)
            {
                return 100.0;
            }
            return Math.Max(0.0, (expected - received) * 100.0 / expected);
        }

        /// <summary>
        /// Test packet spacing in us for a payload length on a PHY.
        /// </summary>
        public static int PacketInterval(int length, Phy phy)
        {
            int airTime;
            switch (phy)
            {
                case Phy.Phy2M:
                case Phy.Phy2mStable:
                    // preamble 2, access address 4, header 2, payload, CRC 3 bytes at 2 Mbit/s
                    airTime = (length + 11) * 4;
                    break;
                case Phy.CodedS8:
                    // preamble, access address, CI and TERM1 take 376 us; header, payload, CRC and TERM2 at 8 us a bit
                    airTime = 376 + (length * 8 + 43) * 8;
                    break;
                case Phy.CodedS2:
                    airTime = 376 + (length * 8 + 43) * 2;
                    break;
                default:
                    // preamble 1, access address 4, header 2, payload, CRC 3 bytes at 1 Mbit/s
                    airTime = (length + 10) * 8;
                    break;
            }
            return (airTime + 249 + 624) / 625 * 625;
        }
    }
}
