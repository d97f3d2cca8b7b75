using System;
using System.Collections.Generic;
using System.Threading;
using Talralor.DotNETLibrary.Communication.Serial.Driver;

namespace Talralor.Bluetooth.DirectTestMode
{
    /// <summary>
    /// A device on the two-wire UART test interface: each command and event word goes over the serial line as two
    /// bytes, most significant byte first.
    /// </summary>
    internal sealed class TwoWireUartDevice : TwoWireDevice
    {
        /// <summary>
        /// The interface answers each command within 50 ms; more is allowed for the serial driver.
        /// </summary>
        public int ResponseTimeout { get; set; } = 1000;

        private readonly IConnection connection;
        private readonly Queue<byte> received = new Queue<byte>();

        /// <param name="connection">The open serial connection to the device, which the device disposes.</param>
        public TwoWireUartDevice(IConnection connection)
        {
            this.connection = connection;
            connection.DataReceived += OnDataReceived;
        }

        protected override ushort Command(ushort command)
        {
            lock (received)
            {
                // A late or unsolicited byte must not be taken for the answer to this command.
                received.Clear();
            }
            connection.TransmitData(new[] { (byte)(command >> 8), (byte)command }, 0, 2);

            var deadline = Environment.TickCount64 + ResponseTimeout;
            lock (received)
            {
                while (received.Count < 2)
                {
                    var left = deadline - Environment.TickCount64;
                    if (left <= 0 || !Monitor.Wait(received, (int)left) && received.Count < 2)
                    {
                        throw new TimeoutException(string.Format("No event for DTM command 0x{0:X4}", command));
                    }
                }
                return (ushort)((received.Dequeue() << 8) | received.Dequeue());
            }
        }

        public override void Dispose()
        {
            connection.DataReceived -= OnDataReceived;
            connection.Dispose();
        }

        private void OnDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (received)
            {
                foreach (var b in e.Data)
                {
                    received.Enqueue(b);
                }
                Monitor.PulseAll(received);
            }
        }
    }
}
