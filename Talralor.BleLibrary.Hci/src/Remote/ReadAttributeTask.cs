/*
 * Reads one attribute value by handle over the connection's GATT client and keeps the returned
 * bytes in ReadData. Run sorts failures into three outcomes: an ATT error response becomes the
 * BleResult produced by AddressConverter.Convert, a lost link becomes ConnectionFailed, and
 * anything else becomes Exception with the exception returned.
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
    internal sealed class ReadAttributeTask : ConnectionTask
    {
        ushort _attributeHandle;
        public ushort AttributeHandle { get => _attributeHandle; private set => _attributeHandle = value; }
        byte[] _readData;
        public byte[] ReadData { get => _readData; private set => _readData = value; }

        private AttErrorCode? AttError { get; set; }

        internal ReadAttributeTask(Central central, RemoteDevice remoteDevice, ushort attributeHandle)
            : base(central, remoteDevice)
        {
            AttributeHandle = attributeHandle;
            ReadData = null;

        }

        public override BleResult Run(IAdapter bleDevice, out Exception exception, int taskExecutionTimeOut, CancellationToken cancellationToken = default(CancellationToken))
        {
            exception = null;
            // AttError is cleared on every run so an error from an earlier attempt is not kept.
            // ReadData is not cleared, so after a failed run it still holds the result of the last
            // successful read, or null if there was none.
            AttError = null;
            try
            {
                if (Connection.IsDisconnected)
                    return BleResult.NotConnected;//No connection now

                ReadData = Connection.Gattc.ReadAttribute(AttributeHandle, cancellationToken);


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

        public override string ToString()
        {
            return $"GATT Read (Connection:0x{Connection.Handle:X2} Handle:0x{AttributeHandle:X4})";
        }


    }
}
