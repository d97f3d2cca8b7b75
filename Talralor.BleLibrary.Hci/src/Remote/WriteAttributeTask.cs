/*
 * Writes a byte array to one attribute handle over the connection's GATT client, using the write
 * type chosen at construction. Run passes handle, data and write type to WriteAttribute and turns
 * the outcome into a BleResult. An ATT error response is stored in AttError and converted through
 * AddressConverter.Convert, a lost link becomes ConnectionFailed, and anything else becomes
 * Exception. ToString builds a log-style description that names the write type and shows the data
 * as text.
 */
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Hci.Local;
using Talralor.BleLibrary.Utility;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core.Gatt;
using System;
using System.Text;
using System.Threading;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;

namespace Talralor.BleLibrary.Hci.Remote
{
    internal class WriteAttributeTask : ConnectionTask
    {
        ushort _attributeHandle;
        public ushort AttributeHandle { get => _attributeHandle; private set => _attributeHandle = value; }
        byte[] _writeData;
        public byte[] WriteData { get => _writeData; private set => _writeData = value; }

        readonly WriteType _writeType;
        public WriteType WriteType => _writeType;
        private AttErrorCode? AttError { get; set; }

        internal WriteAttributeTask(Central central, RemoteDevice remoteDevice, ushort attributeHandle, byte[] writeData, WriteType writeType)
            : base(central, remoteDevice)
        {
            AttributeHandle = attributeHandle;
            WriteData = writeData;
            _writeType = writeType;

        }

        public override BleResult Run(IAdapter bleDevice, out Exception exception, int taskExecutionTimeOut, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;
            // Cleared at the start of each run so that only an error from this attempt remains
            // stored.
            AttError = null;
            try
            {
                if (Connection.IsDisconnected)
                    return BleResult.NotConnected;//No connection now

                Connection.Gattc.WriteAttribute(AttributeHandle, WriteData, WriteType, cancellationToken);

                return BleResult.Success;
            }
            catch (AttErrorException ex)
            {
                AttError = ex.Error;
                return AddressConverter.Convert(ex.Error);
            }
            catch (ConnectionLostException)
            {
                return BleResult.ConnectionFailed;
            }
            catch (Exception ex)
            {
                exception = ex;
                return BleResult.Exception;
            }
        }

        /// <summary>
        /// Only the three WriteType values listed have text. Any other value throws
        /// ArgumentOutOfRangeException, which ToString does not catch.
        /// </summary>
        static string WriteTypeToString(WriteType type)
        {
            switch (type)
            {
                case WriteType.WriteCommand:
                    return "Write Command";
                case WriteType.WriteRequest:
                    return "Write Request";
                case WriteType.Queued:
                    return "Queued Write";
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public override string ToString()
        {
            // An attribute handle of 37 prints as Handle:0x0025 under the X4 format, and a
            // connection handle of 5 prints as 0x05 under X2. WriteData is rendered through
            // TextConverter.GetText.
            return $"GATT {WriteTypeToString(WriteType)} (Connection:0x{Connection.Handle:X2} Handle:0x{AttributeHandle:X4} Data:{TextConverter.GetText(WriteData)})";
        }

    }
}
