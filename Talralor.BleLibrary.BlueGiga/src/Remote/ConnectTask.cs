/*
 * Opens a connection from the local central to one peripheral and reports how it ended. Start
 * sends the connect command and waits briefly for its response; it also attaches a status handler
 * and a disconnect handler, which both filter by ConnectionHandle. A success response hands
 * completion to those handlers: a status event with bit 1 set in its flags completes with Success
 * and fills ParameterSet, while a disconnect on that handle completes with Aborted. OnCompleted
 * sends an end-procedure command for any other outcome, and Cleanup detaches the event handlers.
 */
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.GAP;
using Talralor.BleLibrary.BlueGiga.Local;
using System;
using System.Linq;
using System.Threading;

namespace Talralor.BleLibrary.BlueGiga.Remote
{
    internal sealed class ConnectTask : GattTaskBase
    {
        /// <summary>
        /// Reset to byte.MaxValue at each Start and replaced by the handle from a successful
        /// connect response; both event handlers compare incoming events against it.
        /// </summary>
        public byte ConnectionHandle { get; private set; }
        /// <summary>
        /// Null until a matching status event with bit 1 set arrives; reset to null at each Start.
        /// </summary>
        public Talralor.BleLibrary.Remote.ParameterSet ParameterSet { get; private set; }

        internal ConnectTask(Central bleCentral, Peripheral bleDevice) : base(bleCentral, bleDevice)
        {
        }

        protected override void Start(CancellationToken token = default(CancellationToken))
        {
            ConnectionHandle = byte.MaxValue;
            ParameterSet = null;

            BleResult result = BleResult.ServerError;

            var waitHandle = new AutoResetEvent(false);

            var connectResponseCallback = new ConnectDirectResponseHandler(
                (s, e) =>
                {
                    result = Central.ToBleResult(e.Result);

                    if (e.Result != 0)
                    {
                        Log.WarnFormat("Connect failed with result 0x{0:X4}", e.Result);
                    }

                    if (result == BleResult.Success)
                    {
                        ConnectionHandle = e.ConnectionHandle;
                    }

                    waitHandle.Set();
                });

            try
            {
                CentralManager.BGAPIHostInternal.ConnectDirectResponse += connectResponseCallback;
                CentralManager.BGAPIHostInternal.ConnectionStatusChanged += Bglib_BLEEventConnectionStatus;
                CentralManager.BGAPIHostInternal.Disconnected += Bglib_BLEEventConnectionDisconnectedEvent;

                // Encodes the boot version as Major*10+Minor, e.g. 1.3 gives 13 and skips the
                // initiating scan parameters, while 1.4 gives 14 and sends them ahead of the
                // connect command.
                if (CentralManager.BootEvent.Major * 10 + CentralManager.BootEvent.Minor >= 14)
                {
                    var setInitiatingParameters = CentralManager.BGAPIHostInternal.BuildSetInitiatingConParametersCommand(BleConfiguration.ConnectScanInterval, BleConfiguration.ConnectScanWindow);
                    CentralManager.EnqueuePacket(setInitiatingParameters, true);
                }

                // The address bytes are passed in reversed order, and the address type byte is 1
                // for a random address and 0 for a public one.
                var BGLibPacket = CentralManager.BGAPIHostInternal.BuildConnectDirectCommand(Peripheral.Address.Address.Reverse().ToArray(), Peripheral.Address.IsRandom ? (byte)1 : (byte)0, BleConfiguration.ConnectMinInterval, BleConfiguration.ConnectMaxInterval, BleConfiguration.ConnectSupervisionTimeout, BleConfiguration.ConnectSlaveLatency);

                CentralManager.EnqueuePacket(BGLibPacket, true);

                // Waits at most 500 ms for the command response; on timeout the task completes
                // with TimeoutError, and the finally block still detaches the response handler.
                if (!waitHandle.WaitOne(500))
                {
                    Completed(BleResult.TimeoutError, null);
                    return;
                }
            }
            finally
            {
                CentralManager.BGAPIHostInternal.ConnectDirectResponse -= connectResponseCallback;
            }

            // A failed response ends the task here; on success Start simply returns, leaving
            // completion to the event handlers that stay attached until Cleanup.
            if (result != BleResult.Success)
            {
                Completed(result, null);
            }
        }

        private void Bglib_BLEEventConnectionDisconnectedEvent(object sender, ConnectionUpdateEvent e)
        {
            if (e.Connection != ConnectionHandle)
            {
                return;
            }

            // Completion is queued on the BGAPI dispatcher instead of running inside the event
            // callback.
            CentralManager.BGAPIDispatcher.QueueUserWorkItem(state => Completed(BleResult.Aborted, null), null);
        }

        private void Bglib_BLEEventConnectionStatus(object sender, ConnectionEstablishedEvent e)
        {
            if (e.Handle != ConnectionHandle)
            {
                return;
            }

            CentralManager.BGAPIDispatcher.QueueUserWorkItem(state =>
            {
                // Status events for this handle without bit 1 set are ignored. The log converts
                // interval units of 1.25 ms and timeout units of 10 ms, e.g. an interval of 40
                // logs 50ms, but ParameterSet keeps the raw values.
                if (Flag(e.Flags, 1))
                {
                    Log.Debug($"Connected (Connection:0x{e.Handle:X2} Flags:{Peripheral.FormatFlags(e.Flags)} Interval:{1.25f * e.Interval}ms Latency:{e.Latency} Timeout:{10 * e.Timeout}ms Bond Handle:0x{e.Bonding:X2})");
                    ParameterSet = new Talralor.BleLibrary.Remote.ParameterSet((int)e.Interval, (int)e.Latency, (int)e.Timeout);
                    Completed(BleResult.Success, null);
                }
            }, null);
        }

        /// <summary>
        /// Success and NotConnected send nothing; every other result, such as a timeout, failure or
        /// abort, enqueues an end-procedure command.
        /// </summary>
        protected override void OnCompleted(BleResult result)
        {
            switch (result)
            {
                case BleResult.Success:
                case BleResult.NotConnected:
                    break;

                default:
                    var bgPacket = CentralManager.BGAPIHostInternal.BuildEndProcedureCommand();

                    CentralManager.EnqueuePacket(bgPacket, true);
                    break;
            }
        }

        /// <summary>
        /// The response handler is already removed in Start's finally block, so only the two event
        /// handlers are detached here.
        /// </summary>
        protected override void Cleanup()
        {
            CentralManager.BGAPIHostInternal.ConnectionStatusChanged -= Bglib_BLEEventConnectionStatus;
            CentralManager.BGAPIHostInternal.Disconnected -= Bglib_BLEEventConnectionDisconnectedEvent;

            base.Cleanup();
        }

        public override string ToString()
        {
            return $"Connect (Address:{Peripheral.Address.ToExtendedString()})";
        }

        /// <summary>
        /// True only when every bit of flag is set in value, e.g. value 0x05 with flag 1 gives 1 ==
        /// 1.
        /// </summary>
        private bool Flag(byte value, byte flag)
        {
            return (value & flag) == flag;
        }
    }
}
