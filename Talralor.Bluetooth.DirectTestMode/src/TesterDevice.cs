using System;
using Talralor.Bluetooth.Connectivity.Testing;

namespace Talralor.Bluetooth.DirectTestMode
{
    /// <summary>
    /// The HID RF tester (016's <see cref="Tester"/>): it relays the two-wire command words to the device on its DTM
    /// cable, sets that device's transmit power and attenuates the RF path between them.
    /// </summary>
    internal sealed class TesterDevice : TwoWireDevice, IDeviceTxPower, IDeviceAttenuation
    {
        private readonly Tester tester;
        private readonly IDisposable[] owned;

        /// <param name="tester">The tester.</param>
        /// <param name="owned">What the device disposes after the tester: its transport and connection.</param>
        public TesterDevice(Tester tester, params IDisposable[] owned)
        {
            this.tester = tester;
            this.owned = owned;
            // the DTM cable through the attenuator
            tester.SetRfMode(RfMode.DtmAttenuated);
        }

        protected override ushort Command(ushort command)
        {
            return tester.DtmCommand(command);
        }

        public void SetTxPower(int level)
        {
            tester.SetDtmPower((sbyte)level);
        }

        /// <summary>
        /// The tester takes and reports the attenuation in thousandths of a dB.
        /// </summary>
        public void SetAttenuation(decimal attenuation, ref decimal measured)
        {
            tester.SetRfAttenuation((int)Math.Round(attenuation * 1000), out int effective);
            measured = effective / 1000m;
        }

        public override void Dispose()
        {
            tester.Dispose();
            foreach (var item in owned)
            {
                item?.Dispose();
            }
        }
    }
}
