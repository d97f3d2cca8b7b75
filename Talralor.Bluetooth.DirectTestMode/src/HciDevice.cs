using System;
using Talralor.Bluetooth.Hci;
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.DirectTestMode
{
    /// <summary>
    /// A controller reached through HCI: the LE test commands run through 019's <see cref="HostController"/>.
    /// On LE 1M the original LE Receiver/Transmitter Test commands are used, on the other PHYs the enhanced ones.
    /// </summary>
    internal sealed class HciDevice : IDevice
    {
        private readonly HostController host;
        private readonly IDisposable[] owned;

        /// <param name="transport">The HCI transport to the controller.</param>
        /// <param name="owned">What the device disposes after the host: the transport and what it was built on.</param>
        public HciDevice(ITransport transport, params IDisposable[] owned)
        {
            host = new HostController(transport);
            this.owned = owned;
        }

        public void Reset()
        {
            host.Reset();
        }

        public void ReceiverTest(int channel, int length, BitPattern pattern, Phy phy)
        {
            if (phy == Phy.Phy1M)
            {
                host.ExecuteCommand(OpCodes.LeReceiverTest, new[] { (byte)channel });
            }
            else
            {
                // The receiver takes the coded PHY whatever its coding: code 3 for both S=8 and S=2.
                byte code = phy == Phy.CodedS2 ? (byte)Phy.CodedS8 : PhyCode(phy);
                host.ExecuteCommand(OpCodes.LeEnhancedReceiverTest, new[] { (byte)channel, code, ModulationIndex(phy) });
            }
        }

        public void TransmitterTest(int channel, int length, BitPattern pattern, Phy phy)
        {
            if (phy == Phy.Phy1M)
            {
                host.ExecuteCommand(OpCodes.LeTransmitterTest, new[] { (byte)channel, (byte)length, (byte)pattern });
            }
            else
            {
                host.ExecuteCommand(OpCodes.LeEnhancedTransmitterTest, new[] { (byte)channel, (byte)length, (byte)pattern, PhyCode(phy) });
            }
        }

        public int TestEnd()
        {
            return BufferAccess.ReadUInt16LittleEndian(host.ExecuteCommand(OpCodes.LeTestEnd), 0);
        }

        public void Dispose()
        {
            host.Dispose();
            foreach (var item in owned)
            {
                item?.Dispose();
            }
        }

        private static byte PhyCode(Phy phy)
        {
            return phy == Phy.Phy2mStable ? (byte)Phy.Phy2M : (byte)phy;
        }

        private static byte ModulationIndex(Phy phy)
        {
            return phy == Phy.Phy2mStable ? (byte)1 : (byte)0;
        }
    }
}
