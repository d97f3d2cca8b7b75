/*
 * Runs once to read the local adapter's details and reset its state. It attaches handlers for the
 * get-info and address-get replies, then queues those two queries, an end-procedure command and
 * disconnects for connection handles 0 through 6. It then blocks for up to 500 ms until both
 * replies are seen. The handlers fill Information, Version and BluetoothAddress, and each sets its
 * own event. The task completes with Success only if both events fire in time, and with
 * NotConnected otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BlueGiga.Local
{
    internal sealed class InitializeCommunicationTask : TaskBase
    {
        private Central Central;
        /// <summary>
        /// Set by the address handler. It is null from the start of Start until the address reply
        /// arrives.
        /// </summary>
        public BluetoothAddress BluetoothAddress { get; set; }
        public IDictionary<string, string> Information { get; private set; }
        /// <summary>
        /// Not reset by Start, so if the get-info reply never arrives it keeps the value from an
        /// earlier run.
        /// </summary>
        public FirmwareVersion Version { get; private set; }
        private ILog Log { get { return Central.Log; } }

        internal InitializeCommunicationTask(Central central)
        {
            Central = central;
            Information = new Dictionary<string, string>();
        }

        protected override void Start(CancellationToken cancellationToken = new CancellationToken())
        {
            // Cleared first because Dictionary.Add throws on a key left over from a previous run.
            Information.Clear();
            BluetoothAddress = null;

            // There is one auto-reset event per expected reply, and WaitAll below needs both of
            // them set.
            var firmwareReady = new AutoResetEvent(false);
            var addressReady = new AutoResetEvent(false);

            // Runs on the thread that raises the reply event. It records every detail before
            // setting firmwareReady, so the waiting thread sees Version already assigned.
            BGAPI.BLE.Responses.System.GetInfoResponseHandler getInfoHandler = (sender, e) =>
            {
                Log.InfoFormat("Firmware Version: {0}.{1}.{2}.{3}", e.Major, e.Minor, e.Patch, e.Build);
                Log.InfoFormat("Link Layer Version: {0}", e.LinkLayerVersion);
                Log.InfoFormat("BGAPI Protocol Version: {0}", e.ProtocolVersion);
                Log.InfoFormat("Hardware Version: {0}", e.Hardware);

                Information.Add("Firmware Version", string.Format("{0}.{1}.{2}.{3}", e.Major, e.Minor, e.Patch, e.Build));
                Information.Add("Link Layer Version", e.LinkLayerVersion.ToString());
                Information.Add("BGAPI Protocol Version", e.ProtocolVersion.ToString());
                Information.Add("Hardware Version", e.Hardware.ToString());

                Version = new FirmwareVersion(e.Major, e.Minor, e.Patch, e.Build);
                firmwareReady.Set();
            };

            BGAPI.BLE.Responses.System.AddressGetResponseHandler addressHandler = (sender, e) =>
            {
                // The reply bytes are reversed before the address is built, and the type is set to
                // Public whatever the reply says.
                BluetoothAddress = new BluetoothAddress(e.Address.Reverse().ToArray(), BluetoothAddressType.Public);
                Log.InfoFormat("Local Address: {0}", BluetoothAddress.ToExtendedString());
                Information.Add("Local Address", BluetoothAddress.ToExtendedString());
                addressReady.Set();
            };
            // Handlers are attached before any command is queued, so a quick reply cannot be
            // missed.
            try
            {
                //register for events
                Central.BGAPIHostInternal.GetInfoResponse += getInfoHandler;
                Central.BGAPIHostInternal.AddressGetResponse += addressHandler;

                //send command to get local information
                Central.EnqueuePacket(Central.BGAPIHostInternal.BuildGetInfoCommand(), true);
                Central.EnqueuePacket(Central.BGAPIHostInternal.BuildAddressGetCommand(), true);
                // Ends any running procedure, such as a scan, then asks for connection handles 0
                // to 6 to be disconnected so the adapter starts with no open links.
                Central.EnqueuePacket(Central.BGAPIHostInternal.BuildEndProcedureCommand(), true);
                Central.EnqueuePacket(Central.BGAPIHostInternal.BuildDisconnectCommand(0), true);
                Central.EnqueuePacket(Central.BGAPIHostInternal.BuildDisconnectCommand(1), true);
                Central.EnqueuePacket(Central.BGAPIHostInternal.BuildDisconnectCommand(2), true);
                Central.EnqueuePacket(Central.BGAPIHostInternal.BuildDisconnectCommand(3), true);
                Central.EnqueuePacket(Central.BGAPIHostInternal.BuildDisconnectCommand(4), true);
                Central.EnqueuePacket(Central.BGAPIHostInternal.BuildDisconnectCommand(5), true);
                Central.EnqueuePacket(Central.BGAPIHostInternal.BuildDisconnectCommand(6), true);

                //wait until we get the responses or a timeout occurs
                if (!WaitHandle.WaitAll(new WaitHandle[] { firmwareReady, addressReady }, 500))
                {
                    // WaitAll returns false if either event is still unset after 500 ms.
                    // Information may then hold only the entries from the reply that did arrive.
                    Log.WarnFormat("Get info/address timeout");
                    Completed(BleResult.NotConnected);
                    return;
                }
                // Completed runs here only when both responses arrived in time.
                Completed(BleResult.Success);
            }
            finally
            {
                //unregister for events
                Central.BGAPIHostInternal.GetInfoResponse -= getInfoHandler;
                // Detaching in finally means a late reply cannot call Information.Add after the
                // task has finished.
                Central.BGAPIHostInternal.AddressGetResponse -= addressHandler;
            }
        }

        public override string ToString()
        {
            return "Initialize communication";
        }
    }
}
