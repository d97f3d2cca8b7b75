using System;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Xunit;

namespace Talralor.BleLibrary.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void AssignedNumbersNameServicesCharacteristicsAndCompanies()
        {
            Assert.Equal("Heart Rate", AssignedNumbers.GetServiceName(new Uuid("0000180d-0000-1000-8000-00805f9b34fb")));
            Assert.Equal("Nordic Signed DFU Service", AssignedNumbers.GetServiceName(new Uuid("FE59")));
            Assert.Equal("Nordic Basic DFU Packet", AssignedNumbers.GetCharacteristicName(new Uuid("00001532-1212-EFDE-1523-785FEABCD123")));
            Assert.Equal("Apple", AssignedNumbers.GetCompanyIdentifier(0x004C));
            Assert.False(AssignedNumbers.TryGetServiceName(new Uuid(0xFFFF), out _));
        }

        [Fact]
        public void BeaconDecoderReadsIBeaconAndAltBeacon()
        {
            var payload = new byte[24];
            payload[0] = 0x02; payload[1] = 0x15;
            for (int i = 0; i < 16; i++) payload[2 + i] = (byte)(i + 1);
            payload[18] = 0x01; payload[19] = 0x02; // major 258
            payload[20] = 0x00; payload[21] = 0x07; // minor 7
            payload[22] = 0xC5; // -59 dBm
            payload[23] = 0x10;

            Assert.True(BeaconDecoder.TryDecodeBeaconData(payload, 0x004C, out var ibeacon));
            Assert.Equal("Beacon: iBeacon, UUID: 01020304-0506-0708-090a-0b0c0d0e0f10, Major: 258, Minor: 7, TxPower: -59", ibeacon);

            payload[0] = 0xBE; payload[1] = 0xAC;
            Assert.Equal("Beacon: AltBeacon, ID1: 01020304-0506-0708-090a-0b0c0d0e0f10, ID2: 258, ID3: 7, TxPower: -59, Data Field: 16",
                BeaconDecoder.ParsePayload(payload, 0x0059));
            Assert.Null(BeaconDecoder.ParsePayload(new byte[22], 0x004C));
        }

        [Theory]
        [InlineData(0xC5, true, BluetoothAddressType.RandomStatic, "C5:11:22:33:44:55 (Random Static)")]
        [InlineData(0x45, true, BluetoothAddressType.RandomResolvable, "45:11:22:33:44:55 (Random Resolvable)")]
        [InlineData(0x05, true, BluetoothAddressType.RandomNonResolvable, "05:11:22:33:44:55 (Random Non Resolvable)")]
        [InlineData(0xC5, false, BluetoothAddressType.Public, "C5:11:22:33:44:55 (Public)")]
        public void BluetoothAddressTakesItsTypeFromTheTopBits(byte first, bool isRandom, BluetoothAddressType type, string text)
        {
            var address = new BluetoothAddress(new byte[] { first, 0x11, 0x22, 0x33, 0x44, 0x55 }, isRandom);

            Assert.Equal(type, address.Type);
            Assert.Equal(text.Substring(0, 17), address.ToString());
            Assert.Equal(text, address.ToExtendedString());
            Assert.Equal(address, new BluetoothAddress(new byte[] { first, 0x11, 0x22, 0x33, 0x44, 0x55 }, type));
            Assert.Throws<ArgumentException>(() => new BluetoothAddress(new byte[5], isRandom));
        }

        [Theory]
        [InlineData(BleResult.NotConnected, typeof(NotConnectedException))]
        [InlineData(BleResult.NotConnectable, typeof(NotConnectableException))]
        [InlineData(BleResult.Timeout, typeof(TimeoutException))]
        [InlineData(BleResult.NotSupported, typeof(NotSupportedException))]
        [InlineData(BleResult.AttErrorInsufficientEncryption, typeof(BleException))]
        public void ExceptionHelperMapsResultsToExceptionsAndBack(BleResult result, Type exceptionType)
        {
            var exception = ExceptionHelper.ResultToException(result, "Write failed");

            Assert.IsType(exceptionType, exception);
            Assert.Equal($"Write failed ({result})", exception.Message);
            Assert.Equal(result, ((BleException)exception).Result);
            Assert.Equal(result, ExceptionHelper.ExceptionToResult(exception));
        }

        [Fact]
        public void ExceptionHelperReportsForeignExceptionsAsFailure()
        {
            Assert.Equal(BleResult.Failure, ExceptionHelper.ExceptionToResult(new InvalidOperationException()));
        }

        private sealed class WaitingTask : ITask
        {
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            public ManualResetEventSlim Awaited;
            public bool Exclusive;
            public bool SawOther;

            public bool IsParallelExecutionProhibited(ITask task) => Exclusive;

            public BleResult Run(IAdapter adapter, out Exception innerException, int timeout, CancellationToken cancellationToken = default)
            {
                innerException = null;
                Started.Set();
                SawOther = Awaited.Wait(timeout);
                return BleResult.Success;
            }
        }

        [Fact]
        public void TaskControllerParallelStartsBothTasksFreedAtOnce()
        {
            var gate = new ManualResetEventSlim();
            var blocker = new WaitingTask { Exclusive = true, Awaited = gate };
            var second = new WaitingTask { Awaited = new ManualResetEventSlim(true) };
            var first = new WaitingTask { Awaited = second.Started };
            var controller = new TaskControllerParallel(null, null);
            controller.Enqueue(blocker, 2000);
            Assert.True(blocker.Started.Wait(2000));
            // Both wait behind the running blocker, so one wake-up frees them together.
            controller.Enqueue(first, 2000);
            controller.Enqueue(second, 2000);
            Thread.Sleep(100);

            gate.Set();

            Assert.True(second.Started.Wait(1000), "second task waits for the first");
            Assert.True(SpinWait.SpinUntil(() => first.SawOther, 2000));
            controller.Dispose();
        }

        /// <summary>Thread-pool timers, with the creating thread held up until a short timer has fired.</summary>
        private sealed class SlowCreatingAdapter : IAdapter
        {
            private readonly IAdapter adapter = new Talralor.BleLibrary.BriraVo.Adapter();

            public Adapter.ITimer CreateTimer(Adapter.TimerCallback timerCallback, object state, int dueTime, int period)
            {
                Adapter.ITimer timer = adapter.CreateTimer(timerCallback, state, dueTime, period);
                Thread.Sleep(dueTime + 200);
                return timer;
            }

            public void TriggerEvent<T>(EventHandler<T> eventHandler, object source, T args) => adapter.TriggerEvent(eventHandler, source, args);

            public void TriggerEvent(EventHandler eventHandler, object source) => adapter.TriggerEvent(eventHandler, source);

            public System.Reflection.Assembly GetAdapterAssembly() => adapter.GetAdapterAssembly();
        }

        private sealed class SilentTask : TaskBase
        {
            protected override void Start(CancellationToken cancellationToken = default)
            {
            }
        }

        [Fact]
        public void TaskBaseTimesOutWhenAShortTimerFiresBeforeStart()
        {
            using var cancel = new CancellationTokenSource(3000);
            Assert.Equal(BleResult.Timeout, new SilentTask().Run(new SlowCreatingAdapter(), out _, 1, cancel.Token));
        }

        [Fact]
        public void KeyManagerRefusesEveryKey()
        {
            Assert.Throws<KeyExpiredException>(() => KeyManager.Unlock(new byte[32]));
            Assert.Throws<KeyExpiredException>(() => KeyManager.Salt);
        }
    }
}
