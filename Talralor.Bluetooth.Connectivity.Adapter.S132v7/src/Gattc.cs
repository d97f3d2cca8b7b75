/*
 * Implements the client side of GATT on a single BLE connection by turning blocking calls into
 * SoftDevice requests and waiting for the matching response events. Every request goes through the
 * connection's WaitForEventToConfirm, which runs a lambda that issues the call and then blocks
 * until an event with the given id arrives or the token is cancelled. Discovery, read and write
 * all hold the connection's SyncRoot for their whole run, so only one of them runs at a time on a
 * connection. All outgoing writes pass through GattcWrite, which retries while the SoftDevice is
 * busy and throws if the link drops. The Async variants only run the blocking methods on the
 * thread pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Connectivity.S132v7;
using Talralor.Bluetooth.Connectivity.S132v7.Gap;
using Talralor.Bluetooth.Connectivity.S132v7.Gatt;
using Talralor.Bluetooth.Connectivity.S132v7.Gattc;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using Result = Talralor.Bluetooth.Connectivity.S132v7.Result;

namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
  /// <summary>
  /// Keeps no state of its own beyond the connection and its logger; all progress lives in locals
  /// of each call, so one instance can serve repeated operations on the same connection.
  /// </summary>
  public sealed class Gattc : IGattc, IDisposable
  {
    private readonly BleConnection connection;
    private readonly ILog log;

    public IConnection Connection
    {
      get
      {
        return connection;
      }
    }

    public ILog Log
    {
      get
      {
        return log;
      }
    }

    /// <summary>
    /// Casts the connection's adapter to this package's Adapter, so an adapter of any other type
    /// throws InvalidCastException on first use.
    /// </summary>
    private ISoftdevice Softdevice
    {
      get
      {
        return ((Adapter)Connection.Adapter).Softdevice;
      }
    }

    internal Gattc(BleConnection connection)
    {
      // The logger name includes the peer address and role, so each connection's output can be
      // told apart.
      this.log = LogManager.GetLogger(string.Format("Talralor.Bluetooth.Connectivity.Adapter.S132v7.Gattc({0}, {1})", connection.Address, connection.Role));
      this.connection = connection;
    }

    /// <summary>
    /// Builds the table in three nested passes: primary services, then characteristics in each
    /// service's handle range, then descriptors between each characteristic and the next one. The
    /// locals startHandle and endHandle are captured by the request lambdas and reassigned between
    /// rounds, so each request reads the current range at the moment it is issued.
    /// </summary>
    public IGattcServiceTable ServiceDiscovery(CancellationToken cancellationToken = new CancellationToken())
    {
      lock (this.connection.SyncRoot)
      {
        Result result;
        // Handle 0 is not a valid attribute handle, so the search starts at 1.
        ushort startHandle = 1;
        ushort endHandle = 0;
        GattcServiceTable gattcServiceTable = new GattcServiceTable(this.connection);
        List<BleGattcService> bleGattcServiceList = new List<BleGattcService>();
        bool servicesDone = false;
        while (!servicesDone)
        {
          BleGattcEvtPrimSrvcDiscRsp eventToConfirm = ((BleConnection)this.Connection).WaitForEventToConfirm<BleGattcEvtPrimSrvcDiscRsp>(() =>
          {
            result = this.Softdevice.BleGattcPrimaryServicesDiscover(this.Connection.Handle, startHandle, null);
            if (result != Result.Success)
              throw new SoftdeviceException("BleGattcPrimaryServicesDiscover", result);
          }, BleEventId.GattcEvtPrimServDiscRsp, cancellationToken);
          // A failed GATT status, or a response with no services, is taken as the end of the list
          // rather than as an error.
          if (eventToConfirm.GattStatus != BleGattStatus.Success || eventToConfirm.Services.Count == 0)
          {
            servicesDone = true;
          }
          else
          {
            bleGattcServiceList.AddRange(eventToConfirm.Services);
            foreach (BleGattcService bleGattcService in eventToConfirm.Services)
              this.Log.Debug(string.Format("Service discovered - (UUID:{0} Start:{1} End:{2})", bleGattcService.Uuid, bleGattcService.HandleRange.StartHandle, bleGattcService.HandleRange.EndHandle));
            // A service ending at 0xFFFF covers the rest of the handle space, so no further
            // request is needed.
            servicesDone = bleGattcServiceList.Last().HandleRange.EndHandle == ushort.MaxValue;
          }
          if (!servicesDone)
            startHandle = (ushort)(bleGattcServiceList.Last().HandleRange.EndHandle + 1);
        }
        foreach (BleGattcService service in bleGattcServiceList)
        {
          // Services whose UUID the adapter cannot convert are left out of the table, together
          // with all of their characteristics.
          Uuid uuid = ((Adapter)this.Connection.Adapter).FromSoftdeviceUuid(service.Uuid);
          if (uuid != null)
          {
            GattcService gattcService = new GattcService(this.connection, uuid, service.HandleRange.StartHandle, service.HandleRange.EndHandle);
            startHandle = service.HandleRange.StartHandle;
            endHandle = service.HandleRange.EndHandle;
            List<BleGattcChar> bleGattcCharList = new List<BleGattcChar>();
            bool characteristicsDone = false;
            while (!characteristicsDone)
            {
              BleGattcEvtCharDiscRsp eventToConfirm = ((BleConnection)this.Connection).WaitForEventToConfirm<BleGattcEvtCharDiscRsp>(() =>
              {
                result = this.Softdevice.BleGattcCharacteristicsDiscover(this.Connection.Handle, new BleGattcHandleRange(startHandle, endHandle));
                if (result != Result.Success)
                  throw new SoftdeviceException("BleGattcCharacteristicsDiscover", result);
              }, BleEventId.GattcEvtCharDiscRsp, cancellationToken);
              if (eventToConfirm.GattStatus != BleGattStatus.Success || eventToConfirm.Chars.Count == 0)
              {
                characteristicsDone = true;
              }
              else
              {
                bleGattcCharList.AddRange(eventToConfirm.Chars);
                foreach (BleGattcChar bleGattcChar in eventToConfirm.Chars)
                  this.Log.Debug(string.Format("Characteristic detected - UUID:{0} Value Handle:{1} Declaration Handle:{2}", bleGattcChar.Uuid, bleGattcChar.HandleValue, bleGattcChar.HandleDeclaration));
                // Stops once the last value handle reaches the service's end handle; otherwise the
                // next request starts one past that value handle.
                characteristicsDone = bleGattcCharList.Last().HandleValue >= endHandle;
              }
              if (!characteristicsDone)
                startHandle = (ushort)(bleGattcCharList.Last().HandleValue + 1);
            }
            for (int index = 0; index < bleGattcCharList.Count; ++index)
            {
              BleGattcChar bleGattcChar = bleGattcCharList[index];
              Uuid characteristicUuid = ((Adapter)this.Connection.Adapter).FromSoftdeviceUuid(bleGattcChar.Uuid);
              if (characteristicUuid != null)
              {
                GattcCharacteristic gattcCharacteristic = new GattcCharacteristic(gattcService, characteristicUuid, this.ToCharacteristicProperties(bleGattcChar.CharProps), bleGattcChar.HandleDeclaration, bleGattcChar.HandleValue);
                List<BleGattcDesc> descriptors = new List<BleGattcDesc>();
                // Descriptors can only sit between this characteristic's value handle and the next
                // characteristic's declaration. For example, value 0x0011 followed by a
                // declaration at 0x0014 gives the range 0x0012 to 0x0013. The last characteristic
                // runs to the service end. The neighbour is taken from the unfiltered list, so a
                // characteristic with an unconvertible UUID still bounds the range.
                startHandle = (ushort)(bleGattcChar.HandleValue + 1);
                endHandle = index + 1 < bleGattcCharList.Count ? (ushort)(bleGattcCharList[index + 1].HandleDeclaration - 1) : service.HandleRange.EndHandle;
                // When the value handle already reaches the range end, there is no room for
                // descriptors and no request is sent.
                bool descriptorsDone = bleGattcChar.HandleValue >= endHandle;
                while (!descriptorsDone)
                {
                  BleGattcEvtDescDiscRsp eventToConfirm = ((BleConnection)this.Connection).WaitForEventToConfirm<BleGattcEvtDescDiscRsp>(() =>
                  {
                    result = this.Softdevice.BleGattcDescriptorsDiscover(this.Connection.Handle, new BleGattcHandleRange(startHandle, endHandle));
                    if (result != Result.Success)
                      throw new SoftdeviceException("BleGattcDescriptorsDiscover", result);
                  }, BleEventId.GattcEvtDescDiscRsp, cancellationToken);
                  if (eventToConfirm.GattStatus != BleGattStatus.Success || eventToConfirm.Descriptors.Count == 0)
                  {
                    descriptorsDone = true;
                  }
                  else
                  {
                    descriptors.AddRange(eventToConfirm.Descriptors);
                    foreach (BleGattcDesc bleGattcDesc in eventToConfirm.Descriptors)
                      this.Log.Debug(string.Format("Descriptor discovered: UUID:{0} Handle:{1}", bleGattcDesc.Uuid, bleGattcDesc.Handle));
                    descriptorsDone = eventToConfirm.Descriptors.Last().Handle >= endHandle;
                  }
                  if (!descriptorsDone)
                    startHandle = (ushort)(descriptors.Last().Handle + 1);
                }
                foreach (BleGattcDesc bleGattcDesc in descriptors)
                {
                  // If several match, the last one found wins.
                  if (bleGattcDesc.Uuid.Uuid == Constants.BLE_UUID_DESCRIPTOR_CLIENT_CHAR_CONFIG)
                    gattcCharacteristic.HandleCccd = bleGattcDesc.Handle;
                }
                gattcService.AddCharacteristic(gattcCharacteristic);
              }
            }
            gattcServiceTable.AddService(gattcService);
          }
        }
        return gattcServiceTable;
      }
    }

    /// <summary>
    /// If the token is already cancelled, Task.Run returns a cancelled task without starting
    /// discovery; after that, cancellation is observed only inside the waits.
    /// </summary>
    public Task<IGattcServiceTable> ServiceDiscoveryAsync(CancellationToken cancellationToken = new CancellationToken())
    {
      return Task.Run<IGattcServiceTable>(() => this.ServiceDiscovery(cancellationToken), cancellationToken);
    }

    /// <summary>
    /// Reads the value at offset 0 and then keeps asking for the rest at the offset equal to the
    /// bytes gathered so far, joining the pieces until a short response arrives. Any failure is
    /// logged and rethrown unchanged.
    /// </summary>
    public byte[] ReadAttribute(ushort handle, CancellationToken cancellationToken = new CancellationToken())
    {
      lock (this.connection.SyncRoot)
      {
        try
        {
          byte[] data = null;
          byte[] buffer = null;
          // The level check avoids building the message strings when debug output is off.
          if (this.Log.Level >= LogLevel.Debug)
          {
            string str = string.Format("Read attribute - Handle:{0}", handle);
            this.Log.Debug(str);
          }
          BleGattcEvtReadRsp eventToConfirm = ((BleConnection)this.Connection).WaitForEventToConfirm<BleGattcEvtReadRsp>(() =>
          {
            Result result = this.Softdevice.BleGattcRead(this.Connection.Handle, handle, 0);
            if (result != Result.Success)
              throw new SoftdeviceException("BleGattcRead", result);
          }, BleEventId.GattcEvtReadRsp, cancellationToken);
          this.ThrowOnGattError(eventToConfirm.GattStatus, "Read");
          buffer = eventToConfirm.Data;
          while (true)
          {
            if (data == null)
            {
              data = buffer;
            }
            else
            {
              byte[] numArray = new byte[data.Length + buffer.Length];
              data.CopyTo(numArray, 0);
              buffer.CopyTo(numArray, data.Length);
              data = numArray;
            }
            // A full response carries AttMtu - 1 bytes (MTU minus the opcode byte), and only a
            // shorter one proves the value has ended. With an MTU of 23, a 50-byte value arrives
            // as 22, 22 and 6 bytes, and the loop returns after the third.
            if (buffer.Length < this.Connection.AttMtu - 1)
            {
              if (this.Log.Level >= LogLevel.Debug)
              {
                string str = string.Format("Read attribute success - Handle:{0} Data:0x{1}", handle, BinaryString.ToString(data));
                this.Log.Debug(str);
              }
              return data;
            }
            eventToConfirm = ((BleConnection)this.Connection).WaitForEventToConfirm<BleGattcEvtReadRsp>(() =>
            {
              // The offset is the length already collected, cast to ushort for the request.
              Result result = this.Softdevice.BleGattcRead(this.Connection.Handle, handle, (ushort)data.Length);
              if (result != Result.Success)
                throw new SoftdeviceException("BleGattcRead", result);
            }, BleEventId.GattcEvtReadRsp, cancellationToken);
            this.ThrowOnGattError(eventToConfirm.GattStatus, "Read");
            buffer = eventToConfirm.Data;
          }
        }
        catch (Exception ex)
        {
          if (this.Log.Level >= LogLevel.Debug)
          {
            string str = string.Format("Read attribute failed - Handle:{0} Error:{1}", handle, ex.Message ?? ex.GetType().ToString());
            this.Log.Debug(str);
          }
          throw;
        }
      }
    }

    public Task<byte[]> ReadAttributeAsync(ushort handle, CancellationToken cancellationToken = new CancellationToken())
    {
      return Task.Run<byte[]>(() => this.ReadAttribute(handle, cancellationToken), cancellationToken);
    }

    public void WriteAttribute(ushort handle, byte[] data, WriteType writeType, CancellationToken cancellationToken = new CancellationToken())
    {
      lock (this.connection.SyncRoot)
      {
        try
        {
          if (this.Log.Level >= LogLevel.Debug)
          {
            string str = string.Format("Write attribute - Handle:{0}, Type:{1}, Data:0x{2}", handle, writeType, BinaryString.ToString(data));
            this.Log.Debug(str);
          }
          switch (writeType)
          {
            case WriteType.WithoutResponse:
              // A Write Command carries an opcode and a two-byte handle, so the payload may be at
              // most AttMtu - 3 bytes. GattcWrite returns once the SoftDevice accepts it, without
              // waiting for any reply from the peer.
              if (data.Length > this.Connection.AttMtu - 3)
                throw new Exception(string.Format("Write Command length of {0} not supported", data.Length));
              BleGattcWriteParams writeParams = new BleGattcWriteParams();
              writeParams.Data = data;
              writeParams.Handle = handle;
              writeParams.WriteOperation = BleGattOp.WriteCmd;
              this.GattcWrite(this.Connection.Handle, writeParams);
              break;
            case WriteType.WithResponse:
              if (data.Length > this.Connection.AttMtu - 3)
                throw new Exception(string.Format("Write Request length of {0} not supported", data.Length));
              // Same size limit as the command case, but this waits for the write response event
              // and turns a non-success status into an exception.
              BleGattcEvtWriteRsp writeResponse = ((BleConnection)this.Connection).WaitForEventToConfirm<BleGattcEvtWriteRsp>(() => this.GattcWrite(this.Connection.Handle, new BleGattcWriteParams()
              {
                Data = data,
                Handle = handle,
                WriteOperation = BleGattOp.WriteReq
              }), BleEventId.GattcEvtWriteRsp, cancellationToken);
              this.ThrowOnGattError(writeResponse.GattStatus, "Write");
              break;
            case WriteType.WithResponseLongWrite:
              ushort offset = 0;
              // Each Prepare Write also carries a two-byte offset, which leaves AttMtu - 5 bytes
              // per chunk. With an MTU of 23 and 40 bytes of data, chunks of 18, 18 and 4 go to
              // offsets 0, 18 and 36.
              int maxChunkLength = this.Connection.AttMtu - 5;
              while (offset < data.Length)
              {
                int length = Math.Min(maxChunkLength, data.Length - offset);
                byte[] chunk = new byte[length];
                Array.Copy(data, offset, chunk, 0, length);
                BleGattcEvtWriteRsp prepareWriteResponse = ((BleConnection)this.Connection).WaitForEventToConfirm<BleGattcEvtWriteRsp>(() => this.GattcWrite(this.Connection.Handle, new BleGattcWriteParams()
                {
                  Data = chunk,
                  Handle = handle,
                  Offset = offset,
                  WriteOperation = BleGattOp.PrepWriteReq
                }), BleEventId.GattcEvtWriteRsp, cancellationToken);
                this.ThrowOnGattError(prepareWriteResponse.GattStatus, "Write");
                // Advances by the chunk just sent so that the next prepare continues exactly where
                // this one ended.
                offset = (ushort)((uint)offset + (uint)(ushort)length);
              }
              // The Execute Write commits all queued chunks at once. It is sent even when data is
              // empty and no chunk was prepared.
              BleGattcEvtWriteRsp executeWriteResponse = ((BleConnection)this.Connection).WaitForEventToConfirm<BleGattcEvtWriteRsp>(() => this.GattcWrite(this.Connection.Handle, new BleGattcWriteParams()
              {
                WriteOperation = BleGattOp.ExecWriteReq,
                Flags = BleGattExecWriteFlag.PreparedWrite
              }), BleEventId.GattcEvtWriteRsp, cancellationToken);
              this.ThrowOnGattError(executeWriteResponse.GattStatus, "Write");
              break;
            default:
              throw new ArgumentOutOfRangeException("writeType", writeType, null);
          }
          if (this.Log.Level >= LogLevel.Debug)
          {
            string str = string.Format("Write attribute success - Handle:{0}", handle);
            this.Log.Debug(str);
          }
        }
        catch (Exception ex)
        {
          if (this.Log.Level >= LogLevel.Debug)
          {
            string str = string.Format("Write attribute failed - Handle:{0} Error:{1}", handle, ex.Message ?? ex.GetType().ToString());
            this.Log.Debug(str);
          }
          throw;
        }
      }
    }

    public Task WriteAttributeAsync(ushort handle, byte[] data, WriteType writeType, CancellationToken cancellationToken = new CancellationToken())
    {
      return Task.Run(() => this.WriteAttribute(handle, data, writeType, cancellationToken), cancellationToken);
    }

    /// <summary>
    /// Issues the confirmation directly, outside the connection lock and without waiting for any
    /// event; the token is not consulted.
    /// </summary>
    public void ConfirmIndication(ushort handle, CancellationToken cancellationToken = new CancellationToken())
    {
      if (this.Log.Level >= LogLevel.Debug)
      {
        string str = string.Format("Confirm indication - Handle:{0}", handle);
        this.Log.Debug(str);
      }
      this.Softdevice.BleGattcHvConfirm(this.Connection.Handle, handle);
    }

    public Task ConfirmIndicationAsync(ushort handle, CancellationToken cancellationToken = new CancellationToken())
    {
      return Task.Run(() => this.ConfirmIndication(handle, cancellationToken), cancellationToken);
    }

    /// <summary>
    /// Statuses above 256 are mapped to ATT error codes by subtracting 256, so a status of 261
    /// becomes ATT code 5. Any other non-success status, 256 included, raises a plain Exception.
    /// </summary>
    private void ThrowOnGattError(BleGattStatus status, string operation)
    {
      if (status != BleGattStatus.Success)
      {
        if ((int)status > 256)
          throw new AttErrorException((AttErrorCode)((int)status - 256), operation + " failed with with ATT error " + status);
        throw new Exception(operation + " failed with with unexpected error " + status.ToString());
      }
    }

    /// <summary>
    /// Copies each SoftDevice property flag into the matching flag independently; a characteristic
    /// with no flags set yields None.
    /// </summary>
    private CharacteristicProperties ToCharacteristicProperties(BleGattCharProps charProps)
    {
      CharacteristicProperties characteristicProperties = CharacteristicProperties.None;
      if (charProps.Read)
        characteristicProperties |= CharacteristicProperties.Read;
      if (charProps.Write)
        characteristicProperties |= CharacteristicProperties.Write;
      if (charProps.WriteWithoutResponse)
        characteristicProperties |= CharacteristicProperties.WriteCommand;
      if (charProps.Notify)
        characteristicProperties |= CharacteristicProperties.Notify;
      if (charProps.Indicate)
        characteristicProperties |= CharacteristicProperties.Indicate;
      if (charProps.Broadcast)
        characteristicProperties |= CharacteristicProperties.Broadcast;
      if (charProps.AuthSignedWrite)
        characteristicProperties |= CharacteristicProperties.SignedWrite;
      return characteristicProperties;
    }

    /// <summary>
    /// Sends one GATT write, retrying for as long as the SoftDevice reports Resources, which means
    /// its queue is full. An event handler is attached before the first attempt, so a
    /// transmit-complete or disconnect event raised during the wait is not missed. The handler is
    /// always detached in the finally block.
    /// </summary>
    private void GattcWrite(ushort connectionHandle, BleGattcWriteParams writeParams)
    {
      AutoResetEvent txComplete = new AutoResetEvent(false);
      HciErrorCode disconnectReason = HciErrorCode.UnspecifiedError;
      AutoResetEvent disconnected = new AutoResetEvent(false);
      EventHandler<BleEventReceivedEventArgs> eventHandler = (sender, e) =>
      {
        BleConnEvt connEvt = e.Event as BleConnEvt;
        // Connection events for other connection handles are ignored; events that are not
        // connection events pass this filter.
        if (connEvt != null && connEvt.ConnectionHandle != this.Connection.Handle)
          return;
        if (e.Event.EventId == BleEventId.GattcEvtWriteCmdTxComplete)
        {
          txComplete.Set();
          return;
        }
        if (e.Event.EventId == BleEventId.GapEvtDisconnected)
        {
          BleGapEvtDisconnected disconnectedEvent = e.Event as BleGapEvtDisconnected;
          if (disconnectedEvent != null)
          {
            // The reason is saved before the event is signalled, so the exception thrown after the
            // wait carries it.
            disconnectReason = disconnectedEvent.Reason;
            disconnected.Set();
          }
        }
      };
      try
      {
        this.Softdevice.EventReceived += eventHandler;
        WaitHandle[] waitHandleArray;
        int index;
        do
        {
          Result result = this.Softdevice.BleGattcWrite(connectionHandle, writeParams);
          if (result == Result.Success)
            return;
          // Any result other than Success or Resources is a hard failure and is not retried.
          if (result != Result.Resources)
            throw new SoftdeviceException("BleGattcWrite", result);
          waitHandleArray = new WaitHandle[2]
          {
            disconnected,
            txComplete
          };
          // Waits up to 10 ms for a slot to free up or for a disconnect. A timeout returns
          // WaitHandle.WaitTimeout (258), which is outside the array bounds, so the loop tries
          // again.
          index = WaitHandle.WaitAny(waitHandleArray, 10);
        }
        while (index < 0 || index >= waitHandleArray.Length || waitHandleArray[index] != disconnected);
        throw new ConnectionLostException(disconnectReason);
      }
      finally
      {
        // Detaching here stops the per-call handler from piling up on the SoftDevice after
        // success, failure or a lost connection.
        this.Softdevice.EventReceived -= eventHandler;
      }
    }

    /// <summary>
    /// The instance holds nothing to release.
    /// </summary>
    public void Dispose()
    {
    }
  }
}
