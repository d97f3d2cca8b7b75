using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ComLib.DataPoint;
using ComLib.EventStorage;
using ComLib.Frame;
using ComLib.Protocol;
using Talralor.DotNETLibrary.Communication.Serial.Protocol.CFC;
using Talralor.DotNETLibrary.Utility;
using Xunit;

namespace ComLib.Tests
{
    /// <summary>
    /// A product session (FrameHandler over HdlcFlowControl over CobsFraming) over an in-memory link to
    /// a product peer.
    /// </summary>
    public class ProtocolTests : IDisposable
    {
        private static readonly DateTime Start = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc);
        private static readonly DataPointAddress Series = new DataPointAddress(DpId.DP_DEVICE_SERIES);
        private static readonly DataPointAddress Name = new DataPointAddress(DpId.DP_NAME);
        private static readonly DataPointAddress Fan = new DataPointAddress(DpId.DP_ODOUR_EXTRACTION_FAN);
        private static readonly DataPointAddress DeviceNumber = new DataPointAddress(DpId.DP_DEVICE_NUMBER);

        private readonly InMemoryLink link = new InMemoryLink();
        private readonly ProductPeer peer;
        private readonly BleProduct product;
        private readonly List<ConnectionState> states = new List<ConnectionState>();

        public ProtocolTests()
        {
            peer = new ProductPeer(link.Product)
                .WithDataPoint(DpId.DP_DEVICE_SERIES, DataPointType.Counter, DpBehavior.Info, 0, 255, U32(0xFC))
                .WithDataPoint(DpId.DP_NAME, DataPointType.String, DpBehavior.Nvm, 0, 32, Encoding.UTF8.GetBytes("Test product\0"))
                .WithDataPoint(DpId.DP_ODOUR_EXTRACTION_FAN, DataPointType.Percent, DpBehavior.Status, 0, 255, U32(50))
                .WithDataPoint(DpId.DP_ODOUR_EXTRACTION_POWER_STEPS, DataPointType.Percent, DpBehavior.Nvm, 0, 100, U32(20), 5)
                .WithDataPoint(DpId.DP_DEVICE_NUMBER, DataPointType.Counter, DpBehavior.Protected, 0, 9999999, U32(1234))
                .WithEventStorage(EsId.EsLog, 8, LogEvent(EsLogCause.Startup, (uint)(Start - DateTime.UnixEpoch).TotalSeconds),
                    LogEvent(EsLogCause.DpSet, 60), LogEvent(EsLogCause.ConnectedBle, 125));
            product = new BleProduct(link.Host);
            product.ConnectionStateChanged += (s, e) => states.Add(e.NewState);
        }

        public void Dispose()
        {
            product.Teardown();
            peer.Dispose();
            link.Dispose();
        }

        private static byte[] U32(uint value)
        {
            var data = new byte[4];
            BufferAccess.WriteUInt32LittleEndian(value, data, 0);
            return data;
        }

        private static byte[] LogEvent(EsLogCause cause, uint seconds)
        {
            var data = new byte[8];
            data[0] = (byte)cause;
            BufferAccess.WriteUInt32LittleEndian(seconds, data, 1);
            return data;
        }

        /// <summary>
        /// The HDLC header of every frame in a COBS byte stream.
        /// </summary>
        private static List<byte> HdlcHeaders(byte[] stream)
        {
            var headers = new List<byte>();
            var start = 0;
            for (var i = 0; i < stream.Length; i++)
            {
                if (stream[i] != 0)
                    continue;
                if (i > start)
                    headers.Add(Cobs.Decode(stream, start, i - start)[0]);
                start = i + 1;
            }
            return headers;
        }

        [Fact]
        public void Establish_OpensTheSessionWithSabmUaThenTakesBothInventories()
        {
            product.Establish();

            Assert.Equal(new[] { ConnectionState.Initialize, ConnectionState.Ready }, states);
            Assert.Equal(0x2F, HdlcHeaders(link.Host.Sent).First());
            Assert.Equal(0x63, HdlcHeaders(link.Product.Sent).First());
            Assert.Equal(5, product.DataPointDefinitionList.Count);
            var fan = product.DataPointDefinitionList.Single(d => d.ParameterId == DpId.DP_ODOUR_EXTRACTION_FAN);
            Assert.Equal(typeof(DataPointPercent), fan.Type);
            Assert.Equal(100, fan.Max);
            Assert.Equal(5, product.DataPointDefinitionList.Single(d => d.ParameterId == DpId.DP_ODOUR_EXTRACTION_POWER_STEPS).NoOfInstances);
            var storage = Assert.Single(product.EventStorageList);
            Assert.Equal(EsId.EsLog, storage.Id);
            Assert.Equal(3, storage.MaxEntries);
        }

        [Fact]
        public void ReadAndWrite_TheProtectedDataPointIsLockedUntilUnlock()
        {
            product.Establish();

            var read = product.Read(new[] { Series, Name, new DataPointAddress(DpId.DP_ODOUR_EXTRACTION_POWER_STEPS, 2) });
            Assert.Equal(0xFCu, Assert.IsType<DataPointNumber>(read[0]).Value);
            Assert.Equal("Test product", Assert.IsType<DataPointString>(read[1]).Value);
            Assert.Equal(20u, Assert.IsType<DataPointPercent>(read[2]).Value);

            var name = (DataPointString)read[1];
            name.Value = "Kitchen";
            product.Write(new IDataPoint[] { name });
            Assert.Equal("Kitchen\0", Encoding.UTF8.GetString(peer.GetValue(Name)));

            var number = new DataPointNumber(product.DataPointDefinitionList.Single(d => d.ParameterId == DpId.DP_DEVICE_NUMBER), null) { Value = 4321 };
            var refused = Assert.Throws<ParameterException>(() => product.Write(new IDataPoint[] { number }));
            Assert.Equal(TransmissionStatus.Locked, refused.TransmissionStatus);
            Assert.Equal(DeviceNumber, refused.Address);

            product.Unlock();
            product.Write(new IDataPoint[] { number });
            Assert.Equal(U32(4321), peer.GetValue(DeviceNumber));
        }

        [Fact]
        public void Notifications_AnEnabledDataPointReportsItsChangeUntilDisabled()
        {
            product.Establish();
            var changed = new BlockingCollection<IDataPoint>();
            product.ParameterChanged += (s, e) => changed.Add(e.DataPoint);

            product.EnableParameterNotification(new[] { Fan });
            peer.SetValue(Fan, U32(75));

            Assert.True(changed.TryTake(out var dataPoint, 3000));
            Assert.Equal(Fan, dataPoint.Address);
            Assert.Equal(75u, ((DataPointPercent)dataPoint).Value);

            product.DisableParameterNotification(new[] { Fan });
            Assert.False(peer.IsNotifying(Fan));
        }

        [Fact]
        public void EventStorage_LogIsReadWithProgressAndTimedFromTheStartup()
        {
            product.Establish();
            var storage = product.EventStorageList.Single();
            var progress = new ConcurrentQueue<(int, int)>();
            storage.ReadProgress += (s, e) => progress.Enqueue((e.Progress, e.Total));

            Assert.True(storage.ReadAllAsync(CancellationToken.None).Wait(5000));

            Assert.Equal((3, 3), progress.Last());
            var entries = storage.Entries.Cast<EventStorageEntryLogBase>().ToList();
            Assert.Equal(new[] { EsLogCause.Startup, EsLogCause.DpSet, EsLogCause.ConnectedBle }, entries.Select(e => e.Cause));
            Assert.Equal(new[] { Start, Start.AddSeconds(60), Start.AddSeconds(125) }, entries.Select(e => e.Time));
        }

        [Fact]
        public void LinkTest_TheProductEchoesTheWrittenBytes()
        {
            product.Establish();
            var notified = new BlockingCollection<byte[]>();
            product.FrameHandler.LinkTestNotified += (s, e) => notified.Add(e.RawValue);

            product.FrameHandler.LinkTestWriteAsync(new byte[] { 1, 2, 3, 0, 250 }).Wait();

            Assert.True(notified.TryTake(out var echo, 3000));
            Assert.Equal(new byte[] { 1, 2, 3, 0, 250 }, echo);
        }

        [Fact]
        public void Read_AnInstanceTheProductLacksIsRefusedByTheProduct()
        {
            product.Establish();

            var refused = Assert.Throws<ParameterException>(() => product.Read(new[] { new DataPointAddress(DpId.DP_ODOUR_EXTRACTION_POWER_STEPS, 7) }));

            Assert.Equal(TransmissionStatus.InvalidInstance, refused.TransmissionStatus);
        }

        [Fact]
        public void Requests_OutsideTheInventoryOrTheBehaviourAreRefused()
        {
            product.Establish();
            var series = product.Read(new[] { Series })[0];

            Assert.Throws<ArgumentException>(() => product.Read(new[] { new DataPointAddress(DpId.DP_RTC_TIME) }));
            Assert.Throws<ArgumentException>(() => product.Write(new[] { series }));
            Assert.Throws<ArgumentException>(() => product.EnableParameterNotification(new[] { Name }));
        }

        [Fact]
        public void Read_WithACancelledTokenFailsAsCancelled()
        {
            product.Establish();

            var error = Assert.Throws<ComLibException>(() => product.Read(new[] { Series }, new CancellationToken(true)));

            Assert.Equal(ComLibCause.Cancelled, error.Cause);
        }

        [Fact]
        public void Hdlc_AReceiverWithAWindowOfOneAcknowledgesTheIFrame()
        {
            using var pipe = new InMemoryLink();
            var receiver = new HdlcFlowControl(pipe.Product, new HdlcConfiguration { TransmitWindowSize = 1 });
            var sender = new HdlcFlowControl(pipe.Host, new HdlcConfiguration());
            var received = new BlockingCollection<byte[]>();
            receiver.DataReceived += (s, e) => received.Add(e.Data);
            try
            {
                sender.Transmit(new byte[] { 1, 2, 3 });

                Assert.True(received.TryTake(out var data, 3000));
                Assert.Equal(new byte[] { 1, 2, 3 }, data);
                // The receiver sends nothing but the acknowledgement: RR with N(R) 1.
                Assert.True(SpinWait.SpinUntil(() => pipe.Product.Sent.Length > 0, 500));
                Assert.Equal(new byte[] { 0x21 }, pipe.Product.Sent);
            }
            finally
            {
                sender.Dispose();
                receiver.Dispose();
            }
        }

        [Fact]
        public void Requests_WithoutSessionFailAsDisconnected()
        {
            var error = Assert.Throws<ComLibException>(() => product.Read(new[] { Series }));

            Assert.Equal(ComLibCause.Disconnected, error.Cause);
        }
    }
}
