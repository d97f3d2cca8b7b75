/*
 * Reads one attribute value from a connected peripheral by its handle and keeps the bytes in
 * Value. Start checks the link, records its connection handle, and subscribes to the dongle's
 * frame event before sending a read command to that link's GATTC task. A read indication for the
 * requested attribute copies its bytes into Value. The completion event for the read operation
 * finishes the task with the reported status, and a disconnect of this link finishes it as
 * Disconnected. Cleanup unsubscribes, and OnCompleted only logs the outcome.
 */
namespace Talralor.BleLibrary.BriraVo.Remote
{
    #region Using Directives

    using System;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Threading;

    using Talralor.BleLibrary.BriraVo.Driver;
    using Talralor.BleLibrary.BriraVo.Driver.Ceva;
    using Talralor.BleLibrary.BriraVo.Local;
    using Talralor.BleLibrary.Utility;
    using Talralor.DotNETLibrary.Log;

    using Newtonsoft.Json;

    #endregion Using Directives

    internal sealed class GattReadTask : ConnectionTaskBase
    {
        #region Fields, incl. Properties

        private ushort handle;

        /// <summary>
        /// Null until a read indication for Handle arrives; it stays null if the read completes
        /// without one.
        /// </summary>
        private byte[] value;

        private ushort connectionHandle;

        /// <summary>
        /// Status taken from the read completion event. It stays null when the task ends another
        /// way, such as not connected or disconnected.
        /// </summary>
        private HostStackErrorCode? errorCode;

        public ushort Handle
        {
            get
            {
                return handle;
            }

            private set
            {
                handle = value;
            }
        }

        public byte[] Value
        {
            get
            {
                return this.value;
            }

            private set
            {
                this.value = value;
            }
        }

        private ushort ConnectionHandle
        {
            get
            {
                return connectionHandle;
            }

            set
            {
                connectionHandle = value;
            }
        }

        private HostStackErrorCode? ErrorCode
        {
            get
            {
                return errorCode;
            }

            set
            {
                errorCode = value;
            }
        }

        #endregion Fields, incl. Properties

        #region Constructors, incl. Builders/Factories

        internal GattReadTask(Talralor.BleLibrary.BriraVo.Local.Central central, Peripheral connection, ushort handle)
            : base(central, connection)
        {
            this.Handle = handle;
            Value = null;
        }

        #endregion Constructors, incl. Builders/Factories

        #region Event Handlers/Delegates/Overrides

        #region Dongle Events

        private void OnDongleFrameReceived(object sender, FrameReceivedEventArgs e)
        {
            // Check link?
            bool isLinkFrame = e.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC || e.Frame.SourceTask.Type == TaskType.TASK_ID_GATTC;

            // Drops GAPC and GATTC frames addressed to another link instance; frames from other
            // task types still reach the switch.
            if (isLinkFrame)
            {
                bool isOwnConnection = e.Frame.SourceTask.Instance == this.ConnectionHandle;
                if (!isOwnConnection)
                {
                    return;
                }
            }

            // Handle dongle event
            switch (e.Frame.Id)
            {
                case MessageId.GATTC_CMP_EVT:

                    // Get message parameters
                    GattcCmpEvt cmpEvt = e.Frame.ParameterObject as GattcCmpEvt;
                    if (cmpEvt == null)
                    {
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    }

                    // Check if read operation is completed
                    if (cmpEvt.Operation != GattcOperation.GATTC_READ)
                    {
                        // Completions of other GATTC operations on this link, such as a write, are
                        // ignored so they cannot finish this read.
                        break;
                    }

                    // Store status
                    ErrorCode = cmpEvt.Status;
                    // The status comes straight from the completion event, so a failed read also
                    // completes here, and Value may still be null.
                    base.Completed(Talralor.BleLibrary.BriraVo.Local.Central.ConvertHostStackErrorCode(cmpEvt.Status), null);

                    break;

                case MessageId.GATTC_READ_IND:

                    // Get message parameters
                    GattcReadInd readInd = e.Frame.ParameterObject as GattcReadInd;
                    if (readInd == null)
                    {
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    }

                    // Check handle
                    if (readInd.Handle != this.Handle)
                    {
                        // Indications for another attribute are skipped; for example, reading
                        // 0x0010 ignores an indication for 0x0011.
                        break;
                    }

                    // Copy value
                    byte[] data = new byte[readInd.Length];
                    // Copies exactly Length bytes from the start of the indication buffer into a
                    // new array; for example, Length 3 gives a three-byte Value. Array.Copy throws
                    // if the buffer is shorter than Length.
                    System.Array.Copy(readInd.Value.ArrayInst, 0, data, 0, readInd.Length);

                    // Store
                    this.Value = data;

                    break;

                // Handle Link termination
                case MessageId.GAPC_DISCONNECT_IND:

                    GapcDisconnectInd disconnectInd = e.Frame.ParameterObject as GapcDisconnectInd;
                    if (disconnectInd == null)
                    {
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    }

                    // Disconnect for this connection?
                    if (disconnectInd.Conhdl != this.ConnectionHandle)
                    {
                        break;
                    }

                    base.Completed(BleResult.Disconnected, null);
                    break;

                default:

                    // Not our business
                    break;
            }
        }

        #endregion Dongle Events

        #region TaskBase Overrides

        protected override void Start(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Reset so that only this run's completion status appears in the failure log.
            this.ErrorCode = null;

            // Check connection
            if (!this.Connection.IsConnected)
            {
                // Finishes before the handler is attached or any frame is sent, so Cleanup's
                // unsubscribe has nothing to remove.
                base.Completed(BleResult.NotConnected, null);
                return;
            }

            // Instance
            this.ConnectionHandle = this.Connection.Connection;

            // Register event(s) for dongle connectivity
            this.Central.Dongle.FrameReceived += this.OnDongleFrameReceived;

            // Transmit frame
            this.Central.Dongle.TransmitFrame(new Frame(MessageId.GATTC_READ_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GATTC, (byte)this.ConnectionHandle), new GattcReadCmd(GattcOperation.GATTC_READ, 0, 0, new GattcReadReq(new GattcReadSimple(this.Handle, 0, 0)))));
        }

        public override bool IsParallelExecutionProhibited(ITask task)
        {
            // This is the same five-type list as in the other link tasks. Any read, write,
            // encryption, authentication or service discovery keeps this read from running
            // alongside it, whatever peripheral that task targets.
            if (task.GetType() == typeof(AuthenticateTask) || task.GetType() == typeof(DiscoverServices) || task.GetType() == typeof(EncryptTask) || task.GetType() == typeof(GattReadTask) || task.GetType() == typeof(GattWriteTask))
            {
                // GAP and GATT operation for speciffied connection/bond prohibited
                return true;
            }

            return false;
        }

        #endregion TaskBase Overrides

        #region TaskBase Methods

        protected override void OnCompleted(BleResult result)
        {
            if (result == BleResult.OK)
            {
                // On success, logs the read bytes as text together with the connection and
                // attribute handles.
                this.Log.Debug(string.Format("GATT Read (Connection:0x{0:X2} Handle:0x{1:X4} Data:{2})", this.ConnectionHandle, this.Handle, TextConverter.GetText(this.Value)));
                return;
            }

            // A failure is logged as a warning, while a failed encryption logs an error. The
            // status suffix appears only when a completion event has set ErrorCode.
            this.Log.Warn(string.Format("GATT Read failed (Connection:0x{0:X2} Handle:0x{1:X4} Result:{2}{3}", this.ConnectionHandle, this.Handle, result, this.ErrorCode.HasValue ? string.Format(" ({0})", this.ErrorCode.Value) : ""));
        }

        protected override void Cleanup()
        {
            // Detaches the handler added in Start, so frames for later operations on this link no
            // longer reach this task.
            this.Central.Dongle.FrameReceived -= this.OnDongleFrameReceived;

            base.Cleanup();
        }

        #endregion TaskBase Methods

        #endregion Event Handlers/Delegates/Overrides

        #region Methods

        #endregion Methods

        #region Object Overrides

        public override string ToString()
        {
            // Uses the peripheral's current handle rather than the stored copy, so it can be
            // formatted before Start.
            return string.Format("GATT Read (Connection:0x{0:X2} Handle:0x{1:X4})", this.Connection.Connection, this.Handle);
        }

        #endregion Object Overrides
    }
}
