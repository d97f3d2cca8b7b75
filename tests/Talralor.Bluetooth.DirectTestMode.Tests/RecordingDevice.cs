using System.Collections.Generic;

namespace Talralor.Bluetooth.DirectTestMode.Tests
{
    /// <summary>
    /// Test helper: hands every call on to a device DeviceFactory built and records it with its outcome, so a test
    /// sees what the application model asked of the device.
    /// </summary>
    internal sealed class RecordingDevice : IDevice, IDeviceTxPower, IDeviceAttenuation
    {
        private readonly IDevice inner;

        public RecordingDevice(IDevice inner) => this.inner = inner;

        public List<string> Calls { get; } = new List<string>();

        public void Reset() => Record("Reset", () => inner.Reset());

        public void ReceiverTest(int channel, int length, BitPattern pattern, Phy phy) =>
            Record($"ReceiverTest({channel},{length},{pattern},{phy})", () => inner.ReceiverTest(channel, length, pattern, phy));

        public void TransmitterTest(int channel, int length, BitPattern pattern, Phy phy) =>
            Record($"TransmitterTest({channel},{length},{pattern},{phy})", () => inner.TransmitterTest(channel, length, pattern, phy));

        public int TestEnd()
        {
            var count = 0;
            Record("TestEnd", () => count = inner.TestEnd());
            return count;
        }

        public void SetTxPower(int level) => Record($"SetTxPower({level})", () => ((IDeviceTxPower)inner).SetTxPower(level));

        public void SetAttenuation(decimal attenuation, ref decimal measured)
        {
            decimal m = 0;
            Record($"SetAttenuation({attenuation})", () => ((IDeviceAttenuation)inner).SetAttenuation(attenuation, ref m));
            measured = m;
            lock (Calls) Calls.Add($"measured {m}");
        }

        public void Dispose() => inner.Dispose();

        private void Record(string call, System.Action action)
        {
            try
            {
                action();
                lock (Calls) Calls.Add(call);
            }
            catch (System.Exception e)
            {
                lock (Calls) Calls.Add(call + " failed: " + e.Message);
                throw;
            }
        }

        public string[] Snapshot()
        {
            lock (Calls) return Calls.ToArray();
        }
    }
}
