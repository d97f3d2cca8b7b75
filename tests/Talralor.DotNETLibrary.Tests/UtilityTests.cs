using System;
using System.Collections.Generic;
using System.Threading;
using Talralor.DotNETLibrary.Extensions;
using Talralor.DotNETLibrary.Utility;
using Xunit;

namespace Talralor.DotNETLibrary.Tests
{
    public class UtilityTests
    {
        [Flags]
        private enum Pins { None = 0, Rts = 1, Dtr = 2, Break = 4 }

        private enum SmallPins : byte { Rts = 1 }

        [Fact]
        public void BinaryString_converts_hex_text_and_bytes_both_ways()
        {
            Assert.Equal(new byte[] { 0x0A, 0xFF }, BinaryString.GetBytes("0a:FF-1", out int discarded));
            Assert.Equal(3, discarded);
            Assert.Equal("01-AB-7E", BinaryString.ToString(new byte[] { 0x00, 0x01, 0xAB, 0x7E }, 1, 3, "-"));
            Assert.Equal(2, BinaryString.GetByteCount("0A-FF-1"));
            Assert.True(BinaryString.InHexFormat("c0ffee"));
            Assert.False(BinaryString.InHexFormat("0x12"));
        }

        [Theory]
        [InlineData("0x1F", true, 31u)]
        [InlineData(" 4096 ", true, 4096u)]
        [InlineData("0X1F", false, 0u)]
        [InlineData("-1", false, 0u)]
        [InlineData("0xG1", false, 0u)]
        public void String_parsing_reads_0x_as_hex_and_the_rest_as_decimal(string input, bool ok, uint expected)
        {
            Assert.Equal(ok, input.TryParseUInt32(out uint value));
            Assert.Equal(expected, value);
        }

        [Fact]
        public void String_parse_helpers_throw_on_bad_input_and_read_hex_data()
        {
            Assert.Equal((ushort)0xBEEF, "0xbeef".ParseUInt16());
            Assert.Equal(new byte[] { 0x01, 0x02 }, "0x0102".ParseData());
            Assert.Throws<ArgumentException>(() => "256".ParseByte());
        }

        [Fact]
        public void Enum_helpers_treat_enums_as_bit_masks()
        {
            var pins = Pins.Rts.Add(Pins.Dtr);
            Assert.Equal(Pins.Rts | Pins.Dtr, pins);
            Assert.True(pins.Has(Pins.Dtr));
            Assert.False(pins.Has(Pins.Break));
            Assert.Equal(Pins.Dtr, pins.Remove(Pins.Rts));
            Assert.True(Pins.Dtr.Is(Pins.Dtr));
            Assert.False(SmallPins.Rts.Has(SmallPins.Rts));
            Assert.Throws<ArgumentException>(() => SmallPins.Rts.Add(SmallPins.Rts));
        }

        [Fact]
        public void FifoExecution_runs_items_in_queue_order_on_one_background_thread_despite_a_failing_item()
        {
            var order = new List<int>();
            var threads = new HashSet<int>();
            var done = new ManualResetEventSlim();
            using (var fifo = new FifoExecution())
            {
                for (int i = 0; i < 50; i++)
                {
                    fifo.QueueUserWorkItem(state =>
                    {
                        threads.Add(Environment.CurrentManagedThreadId);
                        order.Add((int)state);
                        if ((int)state == 10)
                            throw new InvalidOperationException("item fails");
                        if ((int)state == 49)
                            done.Set();
                    }, i);
                }
                Assert.True(done.Wait(5000));
            }

            Assert.Equal(50, order.Count);
            for (int i = 0; i < 50; i++)
                Assert.Equal(i, order[i]);
            Assert.NotEqual(Environment.CurrentManagedThreadId, Assert.Single(threads));
        }

        [Fact]
        public void FifoExecution_refuses_work_after_dispose()
        {
            var fifo = new FifoExecution();
            fifo.Dispose();
            Assert.Throws<ObjectDisposedException>(() => fifo.QueueUserWorkItem(_ => { }));
        }
    }
}
