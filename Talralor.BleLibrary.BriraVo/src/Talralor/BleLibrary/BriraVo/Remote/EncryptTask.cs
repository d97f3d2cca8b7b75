/*
 * Encrypts an existing link to a peripheral with the long-term key of a stored bond, and reports
 * the outcome through task completion. Start checks the link and records its connection handle. It
 * then subscribes to the dongle's frame event before sending one encrypt command to that link's
 * GAPC task, so no reply can arrive unhandled. OnDongleFrameReceived then waits. An encrypt
 * indication records the new Auth and a no-error code. A disconnect of this link completes the
 * task as Disconnected. The completion event for the encrypt operation completes it with the
 * recorded code. Cleanup unsubscribes from the dongle event, and OnCompleted only logs.
 */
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

    internal sealed class EncryptTask : ConnectionTaskBase
    {
        #region Fields, incl. Properties

        private Talralor.BleLibrary.BriraVo.Local.Bond bond;

        /// <summary>
        /// Authentication level reported by the encrypt indication; it keeps its default until one
        /// arrives.
        /// </summary>
        private GapAuth auth;

        /// <summary>
        /// Copy of the peripheral's handle, taken in Start and used both to address the command and
        /// to filter incoming frames.
        /// </summary>
        private ushort connectionHandle;

        /// <summary>
        /// Null after Start. An encrypt indication sets it to no-error; if the completion event
        /// arrives first, it is set to unexpected.
        /// </summary>
        private HostStackErrorCode? errorCode;

        public Talralor.BleLibrary.BriraVo.Local.Bond Bond
        {
            get
            {
                return bond;
            }

            private set
            {
                bond = value;
            }
        }

        public GapAuth Auth
        {
            get
            {
                return auth;
            }

            private set
            {
                auth = value;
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

        internal EncryptTask(Talralor.BleLibrary.BriraVo.Local.Central central, Peripheral connection, Talralor.BleLibrary.BriraVo.Local.Bond bond)
            : base(central, connection)
        {
            Bond = bond;
        }

        #endregion Constructors, incl. Builders/Factories

        #region Event Handlers/Delegates/Overrides

        #region Dongle Events

        private void OnDongleFrameReceived(object sender, FrameReceivedEventArgs e)
        {
            // Filter frames from dongle
            bool isLinkFrame = e.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC || e.Frame.SourceTask.Type == TaskType.TASK_ID_GATTC;

            // Only GAPC and GATTC frames carry a per-link instance, and those for another link are
            // dropped here. Frames from any other task type go on to the switch below.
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
                case MessageId.GAPC_DISCONNECT_IND:

                    // Get message parameters
                    GapcDisconnectInd disconnectInd = e.Frame.ParameterObject as GapcDisconnectInd;
                    if (disconnectInd == null)
                    {
                        // A frame whose parameters don't match its id throws out of the event
                        // handler instead of being ignored.
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    }

                    // Disconnect for this connection?
                    if (disconnectInd.Conhdl != this.ConnectionHandle)
                    {
                        break;
                    }

                    base.Completed(BleResult.Disconnected, null);
                    break;

                case MessageId.GAPC_ENCRYPT_IND:

                    // Get message parameters
                    GapcEncryptInd encryptInd = e.Frame.ParameterObject as GapcEncryptInd;
                    if (encryptInd == null)
                    {
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    }

                    // Log
                    this.Log.Debug(string.Format("Encrypted connection (Connection:0x{0:X2} Auth:{1})", e.Frame.SourceTask.Instance, encryptInd.Auth));

                    // Store (new) link status/capabilities
                    this.Auth = encryptInd.Auth;
                    // Marks success so the later completion event reports OK; the indication
                    // itself does not finish the task.
                    this.ErrorCode = HostStackErrorCode.GAP_ERR_NO_ERROR;

                    break;

                case MessageId.GAPC_CMP_EVT:

                    // Get message parameters
                    GapcCmpEvt cmpEvt = e.Frame.ParameterObject as GapcCmpEvt;
                    if (cmpEvt == null)
                    {
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    }

                    // Check if encrypt operation is completed
                    if (cmpEvt.Operation == GapcOperation.GAPC_ENCRYPT)
                    {
                        // The outcome depends only on whether an encrypt indication came first.
                        // Indication then completion gives GAP_ERR_NO_ERROR; completion alone
                        // gives GAP_ERR_UNEXPECTED. Either code is then mapped to a BleResult by
                        // the central.
                        if (!this.ErrorCode.HasValue)
                        {
                            this.ErrorCode = HostStackErrorCode.GAP_ERR_UNEXPECTED;
                        }

                        base.Completed(Talralor.BleLibrary.BriraVo.Local.Central.ConvertHostStackErrorCode(this.ErrorCode.Value), null);
                    }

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
            // Cleared so that a value from an earlier run cannot decide this run's result.
            this.ErrorCode = null;

            // Check connection
            if (!this.Connection.IsConnected)
            {
                // Completes without subscribing or sending anything, so ErrorCode stays null and
                // the failure log has no code suffix.
                base.Completed(BleResult.NotConnected, null);
                return;
            }

            // Store connection/bond handle
            this.ConnectionHandle = this.Connection.Connection;

            // Register event(s) for dongle connectivity
            this.Central.Dongle.FrameReceived += this.OnDongleFrameReceived;

            // Start operation
            this.SendEncryptCommand();
        }

        public override bool IsParallelExecutionProhibited(ITask task)
        {
            // Compares exact runtime types, so a subclass of one of these five would not match.
            // The other task's connection is not compared, so these tasks are kept apart across
            // all peripherals.
            if (task.GetType() == typeof(AuthenticateTask) || task.GetType() == typeof(DiscoverServices) || task.GetType() == typeof(EncryptTask) || task.GetType() == typeof(GattReadTask) || task.GetType() == typeof(GattWriteTask))
            {
                // GAP and GATT operation for speciffied connection/bond prohibited
                return true;
            }

            return false;
        }

        #endregion TaskBase Overrides

        #endregion Event Handlers/Delegates/Overrides

        #region Methods

        #region Dongle Methods

        /// <summary>
        /// Build and send encrypt command for bonding
        /// </summary>
        private void SendEncryptCommand()
        {
            // The handle is cast to byte for the destination task instance, so only its low eight
            // bits are used; for example, handle 0x0001 gives instance 0x01. The bond's Ltk is
            // passed as the key.
            this.Central.Dongle.TransmitFrame(new Frame(MessageId.GAPC_ENCRYPT_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPC, (byte)this.ConnectionHandle), new GapcEncryptCmd(GapcOperation.GAPC_ENCRYPT, Bond.Ltk)));
        }

        #endregion Dongle Methods

        #region TaskBase Methods

        protected override void OnCompleted(BleResult result)
        {
            if (result != BleResult.OK)
            {
                // ErrorCode is appended in parentheses only when set; for example, a Disconnected
                // result before any indication logs no code.
                this.Log.Error(string.Format("Encrypt failed (Connection:0x{0:X2} Result:{1}{2}", this.ConnectionHandle, result, this.ErrorCode.HasValue ? string.Format(" ({0})", this.ErrorCode.Value) : ""));
                return;
            }

            this.Log.Debug(string.Format("Encrypted (Connection:0x{0:X2})", this.ConnectionHandle));
        }

        protected override void Cleanup()
        {
            // Detaches the handler added in Start, so later dongle frames no longer reach this
            // task.
            this.Central.Dongle.FrameReceived -= this.OnDongleFrameReceived;

            base.Cleanup();
        }

        #endregion TaskBase Methods

        #endregion Methods

        #region Object Overrides

        public override string ToString()
        {
            // Reads the address from the peripheral directly, so it can be formatted before Start
            // has stored a handle.
            return "Encrypt (Address:" + this.Connection.Address.ToExtendedString() + ")";
        }

        #endregion Object Overrides
    }
}
