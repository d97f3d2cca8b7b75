namespace Talralor.BleLibrary.BriraVo.Remote
{
    #region Using Directives

    using System;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using Talralor.BleLibrary.BriraVo.Driver;
    using Talralor.BleLibrary.BriraVo.Driver.Ceva;
    using Talralor.BleLibrary.BriraVo.Local;
    using Talralor.BleLibrary.Utility;
    using Talralor.DotNETLibrary.Log;

    using Newtonsoft.Json;

    #endregion Using Directives

    /// <summary>
    /// GATT Write. https://bluetooth-mall.com/blog/about-gatt-write-request-and-write-command.html
    /// 
    /// A Write Request is typically used when we want the BLE server to leave a response whether the write was successful or not. If the write was not successful, an Error response will be sent instead. The ATT error codes provide the possible errors for a failed write attempt. This method has an acknowledgement procedure, so only one can be executed at a time.
    /// 
    /// A Write Command does not leave a response so there’s no acknowledgement from the server whether a write was successful or not. It is therefore impossible to take any corrective actions if a write was not successful. On the other hand it allows faster write attempts, since no immediate confirmation is needed.
    /// </summary>
    internal class GattWriteTask : ConnectionTaskBase
    {
        #region Fields, incl. Properties

        private ushort handle;

        private byte[] value;

        private readonly bool command;

        private ushort connectionHandle;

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

        public bool IsCommand
        {
            get
            {
                return command;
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

        internal GattWriteTask(Talralor.BleLibrary.BriraVo.Local.Central central, Peripheral connection, ushort handle, byte[] value, bool command)
            : base(central, connection)
        {
            this.Handle = handle;
            this.Value = value;
            // Fixed at construction; selects GATTC_WRITE_NO_RESPONSE when true and GATTC_WRITE
            // otherwise.
            this.command = command;
        }

        #endregion Constructors, incl. Builders/Factories

        #region Event Handlers/Delegates/Overrides

        #region Dongle Events

        private void OnDongleFrameReceived(object sender, FrameReceivedEventArgs e)
        {
            // Check link?
            bool isLinkFrame = e.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC || e.Frame.SourceTask.Type == TaskType.TASK_ID_GATTC;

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

                    // Check write
                    switch (cmpEvt.Operation)
                    {
                        // Both write kinds are accepted, since the task sent exactly one of them.
                        case GattcOperation.GATTC_WRITE_NO_RESPONSE:
                        case GattcOperation.GATTC_WRITE:

                            // Store
                            this.ErrorCode = cmpEvt.Status;

                            // Status of the completion event is stored first so the failure log
                            // can show it.
                            base.Completed(Talralor.BleLibrary.BriraVo.Local.Central.ConvertHostStackErrorCode(cmpEvt.Status), null);
                            break;

                        default:

                            // Not our business
                            break;
                    }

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
            // Cleared so a failure log never shows a status from an earlier run.
            this.ErrorCode = null;

            // Check link?
            if (!this.Connection.IsConnected)
            {
                base.Completed(BleResult.NotConnected, null);
                return;
            }

            // Store connection handle
            this.ConnectionHandle = this.Connection.Connection;

            // Register event(s) for dongle connectivity
            this.Central.Dongle.FrameReceived += this.OnDongleFrameReceived;

            // Transmit frame
            this.Central.Dongle.TransmitFrame(new Frame(MessageId.GATTC_WRITE_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GATTC, (byte)this.ConnectionHandle), new GattcWriteCmd(this.IsCommand ? GattcOperation.GATTC_WRITE_NO_RESPONSE : GattcOperation.GATTC_WRITE, 1, 0, this.Handle, 0, (ushort)this.Value.Length, 0, new ByteArray(this.Value))));
        }

        /// <summary>
        /// Same exclusion set as the read and encrypt tasks, serialising link operations.
        /// </summary>
        public override bool IsParallelExecutionProhibited(ITask task)
        {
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
                this.Log.Debug(string.Format("GATT {0} (Connection:0x{1:X2} Handle:0x{2:X4} Data:{3})", this.IsCommand ? "Write Command" : "Write Request", this.ConnectionHandle, this.Handle, TextConverter.GetText(this.Value)));
                return;
            }

            // Unlike a success, a failed write also logs its data so the attempted value can be
            // traced.
            this.Log.Warn(string.Format("GATT {0} failed (Connection:0x{1:X2} Handle:0x{2:X4} Data:{3} Result:{4}{5})", this.IsCommand ? "Write Command" : "Write Request", this.ConnectionHandle, this.Handle, TextConverter.GetText(this.Value), result, this.ErrorCode.HasValue ? string.Format(" ({0})", this.ErrorCode.Value) : ""));
        }

        protected override void Cleanup()
        {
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
            return string.Format("GATT {0} (Connection:0x{1:X2} Handle:0x{2:X4} Data:{3})", this.IsCommand ? "Write Command" : "Write Request", this.Connection.Connection, this.Handle, TextConverter.GetText(this.Value));
        }

        #endregion Object Overrides
    }
}
