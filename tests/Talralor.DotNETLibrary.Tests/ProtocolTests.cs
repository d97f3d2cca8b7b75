using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talralor.DotNETLibrary.Communication.Serial.Protocol;
using Talralor.DotNETLibrary.Communication.Serial.Protocol.CFC;
using Talralor.DotNETLibrary.Crc;
using Xunit;
using Hdlc = Talralor.DotNETLibrary.Communication.Serial.Protocol.HDLC;

namespace Talralor.DotNETLibrary.Tests
{
    public class HdlcProtocolTests
    {
        [Fact]
        public void Hdlc_frames_are_byte_stuffed_on_the_wire_and_arrive_unstuffed()
        {
            var (ca, cb) = InMemoryConnection.CreatePair("hdlc");
            var wire = new List<byte[]>();
            ca.DataTransmitted += (s, e) => wire.Add(e.Data);
            using var a = new Hdlc.Protocol<Frame>(ca, d => new Frame(d));
            using var b = new Hdlc.Protocol<Frame>(cb, d => new Frame(d));
            var received = new List<byte[]>();
            b.FrameReceived += (s, e) => received.Add(e.Frame.Data);

            a.TransmitFrame(new Frame(new byte[] { 0x7E, 0x7D, 0x01 }));

            Assert.Equal(new byte[] { 0x7E, 0x7D, 0x01 }, Assert.Single(received));
            Assert.Equal(new byte[] { 0x7E, 0x7D, 0x5E, 0x7D, 0x5D, 0x01 }, wire[0].Take(6));
            Assert.Equal(0x7E, wire[0][^1]);
        }

        [Fact]
        public void Hdlc_drops_a_frame_with_a_bad_checksum_and_joins_a_frame_split_across_chunks()
        {
            var (ca, cb) = InMemoryConnection.CreatePair("hdlc");
            var wire = new List<byte[]>();
            ca.DataTransmitted += (s, e) => wire.Add(e.Data);
            using var a = new Hdlc.Protocol<Frame>(ca, d => new Frame(d));
            using var b = new Hdlc.Protocol<Frame>(cb, d => new Frame(d));
            var received = new List<byte[]>();
            b.FrameReceived += (s, e) => received.Add(e.Frame.Data);
            a.TransmitFrame(new Frame(new byte[] { 0x10, 0x20, 0x30 }));
            var good = wire[0];

            var corrupt = (byte[])good.Clone();
            corrupt[2] ^= 0x01;
            ca.TransmitData(corrupt, 0, corrupt.Length);
            ca.TransmitData(good, 0, 3);
            ca.TransmitData(good, 3, good.Length - 3);

            Assert.Equal(2, received.Count);
            Assert.Equal(new byte[] { 0x10, 0x20, 0x30 }, received[1]);
        }

        [Fact]
        public void Sapi_command_frames_travel_over_hdlc_and_a_frame_the_factory_rejects_is_dropped()
        {
            var (ca, cb) = InMemoryConnection.CreatePair("sapi");
            using var a = new Hdlc.Protocol<SapiCommandFrame>(ca, d => new SapiCommandFrame(d));
            using var raw = new Hdlc.Protocol<Frame>(ca, d => new Frame(d));
            using var b = new Hdlc.Protocol<SapiCommandFrame>(cb, d => new SapiCommandFrame(d));
            var received = new List<SapiCommandFrame>();
            b.FrameReceived += (s, e) => received.Add(e.Frame);
            var sent = new SapiCommandFrame(0x10, 0x02, new byte[] { 1, 2, 3 });

            raw.TransmitFrame(new Frame(new byte[] { 0x10 }));
            a.TransmitFrame(sent);

            var got = Assert.Single(received);
            Assert.Equal(sent, got);
            Assert.Equal(new byte[] { 0x10, 0x02, 1, 2, 3 }, got.Data);
            Assert.Equal("Sapi:0x10 Command:0x02 Payload:0x010203", got.ToString());
        }

        [Fact]
        public void Sapi_control_frame_splits_header_and_payload_and_short_frames_are_refused()
        {
            var frame = new SapiControlFrame(new byte[] { 0x20, 0x05, 0xAA });
            Assert.Equal(new byte[] { 0xAA }, frame.Payload);
            Assert.Equal("Sapi:0x20 Control:0x05 Payload:0xAA", frame.ToString());
            Assert.Equal(new byte[] { 0x20, 0x06 }, new SapiControlFrame(0x20, 0x06, null).Data);
            Assert.Throws<ArgumentException>(() => new SapiControlFrame(new byte[] { 0x20 }));
            Assert.Throws<ArgumentException>(() => new SapiCommandFrame(new byte[] { 0x20 }));
        }
    }

    public class CfcProtocolTests
    {
        private static (Protocol<Frame>, Protocol<Frame>, InMemoryConnection, InMemoryConnection) CfcPair(HdlcVariant variant, int window = 4)
        {
            var (ca, cb) = InMemoryConnection.CreatePair("cfc");
            var crc = new Crc16Provider(Crc16Algorithm.X25, ByteOrder.LittleEndian);
            return (new Protocol<Frame>(ca, crc, d => new Frame(d), 64, variant, window),
                    new Protocol<Frame>(cb, crc, d => new Frame(d), 64, variant, window), ca, cb);
        }

        [Theory]
        [InlineData(new byte[] { 0x11, 0x00, 0x22 }, new byte[] { 0x02, 0x11, 0x02, 0x22 })]
        [InlineData(new byte[] { 0x00 }, new byte[] { 0x01, 0x01 })]
        [InlineData(new byte[] { 0x11, 0x00 }, new byte[] { 0x02, 0x11, 0x01 })]
        public void Cobs_encodes_without_zero_bytes_and_decodes_back(byte[] plain, byte[] encoded)
        {
            Assert.Equal(encoded, Cobs.Encode(plain));
            Assert.Equal(plain, Cobs.Decode(encoded));
        }

        [Theory]
        [InlineData(254, 255)]
        [InlineData(255, 257)]
        public void Cobs_splits_long_zero_free_runs_into_full_blocks(int length, int encodedLength)
        {
            var plain = Enumerable.Range(0, length).Select(i => (byte)(i % 255 + 1)).ToArray();
            var encoded = Cobs.Encode(plain);
            Assert.Equal(encodedLength, encoded.Length);
            Assert.Equal(0xFF, encoded[0]);
            Assert.Equal(plain, Cobs.Decode(encoded));
        }

        [Theory]
        [InlineData(new byte[] { 0x02, 0x00 })]
        [InlineData(new byte[] { 0x03, 0x11 })]
        public void Cobs_refuses_invalid_encodings(byte[] encoded)
        {
            Assert.ThrowsAny<Exception>(() => Cobs.Decode(encoded));
        }

        [Fact]
        public void Cfc_without_flow_control_sends_delimited_cobs_frames_and_drops_corrupt_ones()
        {
            var (a, b, ca, cb) = CfcPair(HdlcVariant.None);
            using (a) using (b)
            {
                var wire = new List<byte[]>();
                ca.DataTransmitted += (s, e) => wire.Add(e.Data);
                var received = new List<byte[]>();
                b.FrameReceived += (s, e) => received.Add(e.Frame.Data);

                a.TransmitFrame(new Frame(new byte[] { 0x00, 0x11, 0x00 }));
                var corrupt = (byte[])wire[0].Clone();
                corrupt[2] ^= 0x80;
                ca.TransmitData(corrupt, 0, corrupt.Length);

                Assert.Equal(new byte[] { 0x00, 0x11, 0x00 }, Assert.Single(received));
                Assert.Equal(0, wire[0][0]);
                Assert.Equal(0, wire[0][^1]);
                Assert.DoesNotContain((byte)0, wire[0].Skip(1).Take(wire[0].Length - 2));
            }
        }

        [Fact]
        public void Cfc_refuses_frames_and_settings_that_do_not_fit()
        {
            var (a, b, ca, _) = CfcPair(HdlcVariant.None);
            using (a) using (b)
            {
                Assert.Equal(59, a.MaxPayloadSize);
                Assert.Throws<ArgumentOutOfRangeException>(() => a.TransmitFrame(new Frame(new byte[60])));
                var crc = new Crc16Provider(Crc16Algorithm.X25, ByteOrder.LittleEndian);
                Assert.Throws<ArgumentOutOfRangeException>(() => new Protocol<Frame>(ca, crc, d => new Frame(d), 5, HdlcVariant.None));
                Assert.Throws<ArgumentOutOfRangeException>(() => new Protocol<Frame>(ca, crc, d => new Frame(d), 64, HdlcVariant.AsynchronousBalancedMode, 0));
            }
        }

        [Fact]
        public void Cfc_hdlc_handshake_then_frames_flow_both_ways_in_order_and_are_acknowledged()
        {
            var (a, b, _, _) = CfcPair(HdlcVariant.AsynchronousBalancedMode);
            using (a) using (b)
            {
                var peerInitialized = new ManualResetEventSlim();
                b.Initialized += (s, e) => peerInitialized.Set();
                var atB = new BlockingCollection<byte[]>();
                b.FrameReceived += (s, e) => atB.Add(e.Frame.Data);
                var atA = new BlockingCollection<byte[]>();
                a.FrameReceived += (s, e) => atA.Add(e.Frame.Data);
                var acknowledged = new BlockingCollection<byte[]>();
                a.FrameTransmitted += (s, e) => acknowledged.Add(e.Frame.Data);

                a.Initialize(waitForCompletion: true);
                Assert.True(peerInitialized.Wait(1000));

                // Ten frames run the 3-bit sequence numbers past their wrap.
                for (int i = 0; i < 10; i++)
                    a.TransmitFrame(new Frame(new byte[] { (byte)i, 0x00 }));
                b.TransmitFrame(new Frame(new byte[] { 0xAA }));

                for (int i = 0; i < 10; i++)
                {
                    Assert.True(atB.TryTake(out var data, 3000));
                    Assert.Equal(new byte[] { (byte)i, 0x00 }, data);
                    Assert.True(acknowledged.TryTake(out data, 3000));
                    Assert.Equal(i, data[0]);
                }
                Assert.True(atA.TryTake(out var back, 3000));
                Assert.Equal(new byte[] { 0xAA }, back);
            }
        }

        [Fact]
        public void Cfc_sends_no_more_than_the_window_until_the_peer_acknowledges()
        {
            var (a, b, ca, _) = CfcPair(HdlcVariant.AsynchronousBalancedMode, window: 2);
            using (a) using (b)
            {
                var atB = new BlockingCollection<byte[]>();
                b.FrameReceived += (s, e) => atB.Add(e.Frame.Data);
                a.TransmitAcknowledgeTimeout = 1000;
                a.Initialize(waitForCompletion: true);
                int sent = ca.TransmitCount;

                b.Suspend();
                for (int i = 0; i < 3; i++)
                    a.TransmitFrame(new Frame(new byte[] { (byte)i }));
                Thread.Sleep(300);
                Assert.Equal(sent + 2, ca.TransmitCount);

                // The unacknowledged frames are sent again after the timeout, then the third.
                b.Resume();
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(atB.TryTake(out var data, 4000));
                    Assert.Equal(i, data[0]);
                }
            }
        }

        [Theory]
        [InlineData(HdlcVariant.AsynchronousBalancedMode, 0x05)]
        [InlineData(HdlcVariant.AsynchronousBalancedModeLegacy, 0x09)]
        public void Cfc_receive_not_ready_holds_the_sender_until_ready_again(HdlcVariant variant, byte rnrHeader)
        {
            var (a, b, _, cb) = CfcPair(variant);
            using (a) using (b)
            {
                var notReady = new ManualResetEventSlim();
                var ready = new ManualResetEventSlim();
                a.ReceiveNotReady += (s, e) => notReady.Set();
                a.ReceiveReady += (s, e) => ready.Set();
                var atB = new BlockingCollection<byte[]>();
                b.FrameReceived += (s, e) => atB.Add(e.Frame.Data);
                byte[] lastFromB = null;
                cb.DataTransmitted += (s, e) => lastFromB = e.Data;
                a.Initialize(waitForCompletion: true);

                b.SetReceiveNotReady();
                Assert.True(notReady.Wait(1000));
                Assert.Equal(rnrHeader, lastFromB[2]);

                a.TransmitFrame(new Frame(new byte[] { 0x42 }));
                Assert.False(atB.TryTake(out _, 300));

                b.ClearReceiveNotReady();
                Assert.True(ready.Wait(1000));
                Assert.True(atB.TryTake(out var data, 2000));
                Assert.Equal(new byte[] { 0x42 }, data);
            }
        }

        [Fact]
        public void Cfc_reset_reports_every_unacknowledged_frame_as_failed()
        {
            var (a, b, _, _) = CfcPair(HdlcVariant.AsynchronousBalancedMode);
            using (a) using (b)
            {
                var failed = new BlockingCollection<byte[]>();
                a.FrameTransmissionFailed += (s, e) => failed.Add(e.Frame.Data);
                a.TransmitAcknowledgeTimeout = 5000;
                a.Initialize(waitForCompletion: true);

                b.Suspend();
                a.TransmitFrame(new Frame(new byte[] { 1 }));
                a.TransmitFrame(new Frame(new byte[] { 2 }));
                a.Reset(waitForCompletion: true);

                Assert.Equal(new[] { 1, 2 }, failed.Select(d => (int)d[0]).Take(2));
            }
        }

        [Fact]
        public void Cfc_resends_an_unacknowledged_frame_then_resets_the_link_when_retries_run_out()
        {
            var (a, b, ca, _) = CfcPair(HdlcVariant.AsynchronousBalancedMode);
            using (a) using (b)
            {
                var reset = new ManualResetEventSlim();
                a.Reseted += (s, e) => reset.Set();
                var failed = new BlockingCollection<byte[]>();
                a.FrameTransmissionFailed += (s, e) => failed.Add(e.Frame.Data);
                a.Initialize(waitForCompletion: true);
                a.TransmitAcknowledgeTimeout = 100;
                a.TransmitMaxRetryCount = 1;
                int sent = ca.TransmitCount;

                b.Suspend();
                a.TransmitFrame(new Frame(new byte[] { 7 }));

                Assert.True(reset.Wait(3000));
                Assert.True(failed.TryTake(out var data, 1000));
                Assert.Equal(new byte[] { 7 }, data);
                Assert.Equal(sent + 2, ca.TransmitCount);
            }
        }

        [Fact]
        public void Cfc_initialize_fails_after_its_retries_when_the_peer_stays_silent()
        {
            var (a, b, ca, _) = CfcPair(HdlcVariant.AsynchronousBalancedMode);
            using (a) using (b)
            {
                a.InitializeTimeout = 100;
                b.Suspend();

                var ex = Assert.Throws<Exception>(() => a.Initialize(waitForCompletion: true));
                Assert.Equal("SABM frame not acknowledged by remote device", ex.Message);
                Thread.Sleep(300);
                Assert.Equal(1 + a.InitializeRetryCount, ca.TransmitCount);
            }
        }
    }
}
