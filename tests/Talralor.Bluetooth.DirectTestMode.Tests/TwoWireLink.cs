using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Threading.Tasks;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.DirectTestMode.Tests
{
    /// <summary>
    /// Test helper: a device on the two-wire UART test interface at the end of an in-memory serial line. It takes the
    /// command words (two bytes, MSB first) the host writes and answers each with an event word from its own state:
    /// setup and tests answer a status event (error for an unknown control or a channel above 39), test end a packet
    /// report with the packets of a transmitter sending a 37-byte LE 1M packet every 625 us on its channel while the
    /// device received there.
    /// </summary>
    internal sealed class TwoWireLink : IConnection
    {
        private readonly List<byte> input = new List<byte>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private long receivingSinceMs = -1;
        private int receivingChannel;

        /// <summary>Channel of the transmitter in the room.</summary>
        public int TransmitterChannel { get; set; }

        /// <summary>The command words received.</summary>
        public List<ushort> Commands { get; } = new List<ushort>();

        public string InstanceName => "TwoWireLink";
        public bool IsOpen { get; private set; }
        public int TransmitTimeout { get; set; }
        public int PropagationDelay { get; set; }
        public ILog Log { get; } = LogManager.GetLogger("TwoWireLink");

        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event EventHandler<DataTransmittedEventArgs> DataTransmitted;
        public event EventHandler<EventArgs> Closed;

        public void Open() => IsOpen = true;

        public void Close() => IsOpen = false;

        public void Dispose() => IsOpen = false;

        public void TransmitData(byte[] buffer, int offset, int count)
        {
            lock (input)
            {
                for (var i = 0; i < count; i++) input.Add(buffer[offset + i]);
                while (input.Count >= 2)
                {
                    var word = (ushort)(input[0] << 8 | input[1]);
                    input.RemoveRange(0, 2);
                    Commands.Add(word);
                    var answer = Answer(word);
                    Task.Run(() => DataReceived?.Invoke(this, new DataReceivedEventArgs(new[] { (byte)(answer >> 8), (byte)answer })));
                }
            }
        }

        private ushort Answer(ushort word)
        {
            int command = word >> 14, field = (word >> 8) & 0x3F;
            switch (command)
            {
                case 0:
                    if (field > 3) return 1;
                    if (field == 0) receivingSinceMs = -1;
                    return 0;
                case 1:
                case 2:
                    if (field > 39) return 1;
                    receivingSinceMs = command == 1 ? clock.ElapsedMilliseconds : -1;
                    receivingChannel = field;
                    return 0;
                default:
                    var count = receivingSinceMs >= 0 && receivingChannel == TransmitterChannel ? (clock.ElapsedMilliseconds - receivingSinceMs) * 1000 / 625 : 0;
                    receivingSinceMs = -1;
                    return (ushort)(0x8000 | Math.Min(count, 0x7FFF));
            }
        }
    }
}
