/*
 * Discovers a connected peripheral's services, then each service's characteristics, then each
 * service's descriptors, collecting them in Services. Start sends a read-by-group-type over the
 * whole handle range and GroupFound events add services; after that, each ProcedureCompleted event
 * moves a three-phase state (mSearchState) and mCurrentServiceIndex forward and sends the next
 * read-by-type or find-information command for one service's handle range. Each command sender
 * waits up to 500 ms for its command response through a temporary handler, while the result
 * handlers stay attached until Cleanup. A disconnect of the captured connection ends the task with
 * Disconnected.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.ATTClient;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.ATTClient;
using Talralor.BleLibrary.BlueGiga.Local;
using Talralor.BleLibrary.BlueGiga.Remote;
using Talralor.BleLibrary.BlueGiga.Service;
using Talralor.BleLibrary.Service;
using Talralor.DotNETLibrary.Utility;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Talralor.BleLibrary.BlueGiga.Remote
{
  internal sealed class ServiceDiscovery : GattTaskBase
  {
    /// <summary>
    /// Filled in arrival order during the service phase; mCurrentServiceIndex indexes into it in
    /// the later phases.
    /// </summary>
    public List<BlueGigaService> Services { get; private set; }

    /// <summary>
    /// Tells ProcedureCompleted which procedure just ended; Idle stands for the service search
    /// begun by Start.
    /// </summary>
    private DiscoveryPhase mSearchState;

    /// <summary>
    /// Reset to 0 when each of the characteristic and descriptor phases begins.
    /// </summary>
    private int mCurrentServiceIndex;

    /// <summary>
    /// Last declaration UUID seen in the descriptor phase; only CharacteristicDeclaration lets
    /// later attributes be attached.
    /// </summary>
    private DeclarationKind mCharacteristicsSearchState;

    /// <summary>
    /// Characteristic that following descriptors attach to; cleared at every recognised declaration
    /// until a value handle matches again.
    /// </summary>
    private BlueGigaCharacteristic mCharacteristic;

    private byte mConnection;

    private enum DiscoveryPhase
    {
      Idle,
      CharacteristicPhase,
      DescriptorPhase
    }

    private enum DeclarationKind
    {
      None,
      PrimaryService,
      SecondaryService,
      Include,
      CharacteristicDeclaration
    }

    internal ServiceDiscovery(Central central, Peripheral peripheral) : base(central, peripheral)
    {
      Services = new List<BlueGigaService>();
      mCharacteristicsSearchState = DeclarationKind.None;
      mCharacteristic = null;
    }

    protected override void Start(CancellationToken cancel = default(CancellationToken))
    {
      // Stays GeneralError unless the matching command response sets it.
      BleResult registeredResult = BleResult.GeneralError;
      AutoResetEvent responseWaitHandle = new AutoResetEvent(false);

      // Ensure connected
      if (!Peripheral.IsConnected) { Completed(BleResult.NotConnected, null); return; }
      // Captured once so every handler filters by the same connection for the whole discovery.
      mConnection = Peripheral.ConnectionHandle;
      ReadByGroupTypeResponseHandler findAllServicesCommandCompleted =
        new ReadByGroupTypeResponseHandler
        (
          delegate (object s, WriteResponse e)
          {
            if (e.Connection != mConnection) { return; }
            registeredResult = Central.ToBleResult(e.Result);
            if (registeredResult != BleResult.Success)
            {
              CentralManager.Log.Info(string.Format("Discover services failed (Result:{0})", registeredResult));
            }
            responseWaitHandle.Set();
          }
        );
      // The first ProcedureCompleted after this is read as the end of the service search.
      mSearchState = DiscoveryPhase.Idle;
      try
      {
        // All handlers are attached before the command is queued; only this response handler is
        // removed in finally, the rest stay until Cleanup.
        CentralManager.BGAPIHostInternal.ReadByGroupTypeResponse +=
          findAllServicesCommandCompleted;
        CentralManager.BGAPIHostInternal.GroupFound += ServiceFound;
        CentralManager.BGAPIHostInternal.AttributeValue += CharacteristicFound;
        CentralManager.BGAPIHostInternal.FindInformationFound += DescriptorFound;
        CentralManager.BGAPIHostInternal.ProcedureCompleted += ProcedureCompleted;
        CentralManager.BGAPIHostInternal.Disconnected += Disconnected;
        CentralManager.Log.Debug("Service discovery...");
        // Searches handles 1 to 0xFFFF for groups of type 0x2800, sent low byte first;
        // DescriptorFound treats the same UUID as a primary service declaration.
        CentralManager.EnqueuePacket(CentralManager.BGAPIHostInternal.BuildReadByGroupTypeCommand(mConnection, 1, 0xFFFF,
          new byte[] { 0x00, 0x28 }), true);
        // Waits at most 500 ms for the command response; the services themselves still arrive
        // later as GroupFound events.
        if (!responseWaitHandle.WaitOne(500))
        {
          CentralManager.Log.Warn("Service discovery response timeout");
          Completed(BleResult.Timeout, null);
        }
        // On success Start returns; the rest of the discovery is driven by ProcedureCompleted on
        // the dispatcher.
        if (registeredResult != BleResult.Success)
        {
          Completed(registeredResult, null);
        }
      }
      finally
      {
        CentralManager.BGAPIHostInternal.ReadByGroupTypeResponse -=
          findAllServicesCommandCompleted;
      }
    }

    protected override void Cleanup()
    {
      CentralManager.BGAPIHostInternal.GroupFound -= ServiceFound;
      CentralManager.BGAPIHostInternal.AttributeValue -= CharacteristicFound;
      CentralManager.BGAPIHostInternal.FindInformationFound -= DescriptorFound;
      CentralManager.BGAPIHostInternal.ProcedureCompleted -= ProcedureCompleted;
      CentralManager.BGAPIHostInternal.Disconnected -= Disconnected;
      base.Cleanup();
    }

    private void ServiceFound
    (
      object sender,
      AttributeReadEvent args
    )
    {
      if (args.Connection != mConnection) { return; }
      // Reverses the event's UUID array in place before building the Uuid, as the other two
      // found-handlers also do.
      Array.Reverse(args.Uuid);
      Uuid uuid = new Uuid(args.Uuid);
      CentralManager.Log.Debug
      (
        string.Format
        (
          "Service discovered (Connection:0x{0:X2} UUID:{1} Start:0x{2:X4} End:0x{3:X4})",
          args.Connection, uuid, args.Start, args.End
        )
      );
      // The start and end handles kept here bound the later characteristic and descriptor searches
      // for this service.
      Services.Add(new BlueGigaService(uuid, args.Start, args.End));
    }

    /// <summary>
    /// Type 0x03 marks a value from the read-by-type procedure; other attribute values are
    /// ignored here.
    /// </summary>
    private void CharacteristicFound(object sender, AttributeIndicationEvent args)
    {
      if (args.Connection != mConnection) { return; }
      if (args.Type == 0x03)
      {
        byte[] data = args.Value;
        // Value is 1 properties byte, a 2-byte handle and a 2- or 16-byte UUID: 19 bytes gives a
        // 16-byte uuidBytes copied from offset 3, 5 bytes a 2-byte one; other lengths are dropped.
        if (data.Length == 5 || data.Length == 19) // 16uuid+2charhandle+1properties
        {
          CharacteristicProperties properties = (CharacteristicProperties)data[0];
          // This little-endian handle at bytes 1 and 2 is what DescriptorFound later matches
          // against args.Handle.
          ushort charHandle = BufferAccess.ReadUInt16LittleEndian(data, 1);
          byte[] uuidBytes = new byte[data.Length - (2 + 1)];
          Array.Copy(data, 2 + 1, uuidBytes, 0, uuidBytes.Length);
          Array.Reverse(uuidBytes);
          Uuid uuid = new Uuid(uuidBytes);
          CentralManager.Log.Debug
          (
            string.Format
            (
              "Characteristic discovered (Connection:0x{0:X2} Service:{1} Characteristic:{2} Handle:0x{3:X4})",
              args.Connection, Services[mCurrentServiceIndex].Uuid, uuid, charHandle
            )
          );
          // Attached to whichever service mCurrentServiceIndex names, so this relies on
          // ProcedureCompleted advancing the index only after that service's search ends.
          Services[mCurrentServiceIndex].AddCharacteristic(new BlueGigaCharacteristic(Peripheral, properties, charHandle, uuid));
        }
      }
    }

    /// <summary>
    /// Receives each attribute that find-information reports for the current service range and
    /// tracks declarations to decide where descriptors belong.
    /// </summary>
    private void DescriptorFound(object sender, AttributeNotificationEvent args)
    {
      if (args.Connection != mConnection) { return; }
      Array.Reverse(args.Uuid);
      Uuid uuid = new Uuid(args.Uuid);
      CentralManager.Log.Debug
      (
        string.Format
        (
          "Descriptor discovered (Connection:0x{0:X2} Handle:0x{1:X4} UUID:{2})",
          args.Connection, args.Handle, uuid
        )
      );
      // Every recognised declaration clears mCharacteristic, so descriptors after a service or
      // include declaration never attach to an earlier characteristic.
      if (uuid.IsSigShortDeclaration())
      {
        if (uuid.Equals(new Uuid("2800")))
        {
          mCharacteristicsSearchState = DeclarationKind.PrimaryService;
          mCharacteristic = null;
        }
        else if (uuid.Equals(new Uuid("2801")))
        {
          mCharacteristicsSearchState = DeclarationKind.SecondaryService;
          mCharacteristic = null;
        }
        else if (uuid.Equals(new Uuid("2802")))
        {
          mCharacteristicsSearchState = DeclarationKind.Include;
          mCharacteristic = null;
        }
        else if (uuid.Equals(new Uuid("2803")))
        {
          mCharacteristicsSearchState = DeclarationKind.CharacteristicDeclaration;
          mCharacteristic = null;
        }
      }
      else if (mCharacteristicsSearchState == DeclarationKind.CharacteristicDeclaration)
      {
        // After a 0x2803 declaration, the next non-descriptor UUID is the characteristic value,
        // which is matched by handle to pick mCharacteristic; descriptors after it attach to that
        // characteristic.
        if (uuid.IsSigShortDescriptor() && mCharacteristic != null)
        {
          // The short UUID is converted to a 16-bit value and cast to DescriptorType.
          DescriptorType type = (DescriptorType)(ushort)uuid;
          // Store handle for CCCD
          if (type == DescriptorType.ClientCharacteristicConfiguration)
          {
            // The CCCD handle is kept on the characteristic itself as well as in its Descriptors.
            mCharacteristic.CccdHandle = args.Handle;
          }
          // Add descriptor to characteristic
          mCharacteristic.Descriptors.Add
          (
            type,
            new BlueGigaDescriptor(mCharacteristic, type, args.Handle)
          );
        }
        else
        {
          // Matched by value handle, so two characteristics sharing a UUID in one service each
          // get their own descriptors.
          foreach (ICharacteristic characteristic in Services[mCurrentServiceIndex].Characteristics)
          {
            // If no handle matches, mCharacteristic stays null and the following descriptors are
            // skipped.
            if (((BlueGigaCharacteristic)characteristic).Handle == args.Handle) { mCharacteristic = (BlueGigaCharacteristic)characteristic; break; }
          }
        }
      }
    }

    /// <summary>
    /// Each completed procedure advances the phase machine on the dispatcher. Example with three
    /// services: the service search succeeds and index 0 gets a characteristic search; completions
    /// at index 0 and 1 move to 1 and 2; at index 2, 2 + 1 &gt;= 3 starts the descriptor phase at
    /// index 0, which runs the same way and ends with Success.
    /// </summary>
    private void ProcedureCompleted(object sender, FindInformationFoundEvent args)
    {
      if (args.Connection != mConnection) { return; }
      CentralManager.BGAPIDispatcher.QueueUserWorkItem(delegate
      {
        BleResult bleResult = Central.ToBleResult(args.Result);
        if (mSearchState == DiscoveryPhase.Idle)
        {
          if (bleResult == BleResult.Success)
          {
            CentralManager.Log.Debug(string.Format("Service discovery successful (Connection:0x{0:X2} Services discovered:{1})", args.Connection, Services.Count));
          }
          else
          {
            CentralManager.Log.Warn(string.Format("Service discovery failed (Connection:0x{0:X2} Result:0x{1:X4})", args.Connection, args.Result));
          }
          if (bleResult != BleResult.Success) { Completed(bleResult, null); return; }
          // With no services the task ends successfully at once, before any phase reads
          // Services[0].
          if (Services.Count == 0) { Completed(BleResult.Success, null); return; }
          CentralManager.Log.Debug("Characteristic discovery...");
          mSearchState = DiscoveryPhase.CharacteristicPhase;
          mCurrentServiceIndex = 0;
          FindCharacteristics();
        }
        else if (mSearchState == DiscoveryPhase.CharacteristicPhase)
        {
          // Attribute-not-found is accepted here, so a service with no characteristics does not
          // end the discovery.
          if (bleResult == BleResult.Success || bleResult == BleResult.Att_AttributeNotFound)
          {
            if (mCurrentServiceIndex + 1 >= Services.Count)
            {
              CentralManager.Log.Debug(string.Format("Characteristic discovery successful (Connection:0x{0:X2})", args.Connection));

              CentralManager.Log.Info("Descriptor discovery...");
              mSearchState = DiscoveryPhase.DescriptorPhase;
              mCurrentServiceIndex = 0;
              FindDescriptors();
            }
            else
            {
              mCurrentServiceIndex++;
              FindCharacteristics();
            }
          }
          else
          {
            CentralManager.Log.Warn
            (
              string.Format
              (
                "Characteristic discovery failed (Connection:0x{0:X2} Handle:0x{1:X4} Result:0x{2:X4})",
                args.Connection, args.CharacteristicHandle, args.Result
              )
            );
            Completed(bleResult, null);
          }
        }
        else if (mSearchState == DiscoveryPhase.DescriptorPhase)
        {
          // In this phase only Success continues; any other result ends the task.
          if (bleResult != BleResult.Success)
          {
            CentralManager.Log.Warn
            (
              string.Format
              (
                "Descriptor discovery failed (Connection:0x{0:X2} Handle:0x{1:X4} Result:0x{2:X4})",
                args.Connection, args.CharacteristicHandle, args.Result
              )
            );
            Completed(bleResult, null);
            return;
          }
          if (mCurrentServiceIndex + 1 >= Services.Count)
          {
            CentralManager.Log.Debug(string.Format("Descriptor discovery successful (Connection:0x{0:X2})", args.Connection));
            Completed(BleResult.Success, null);
          }
          else
          {
            mCurrentServiceIndex++;
            FindDescriptors();
          }
        }
        else
        {
          CentralManager.Log.Error("Unexpected state in service discovery");
          Completed(BleResult.GeneralError, null);
        }
      }, null);
    }

    /// <summary>
    /// Sends a read-by-type for type 0x2803 (low byte first) over the current service's handle
    /// range and blocks the calling dispatcher work item up to 500 ms for the command response; the
    /// characteristics arrive through CharacteristicFound and the end of the search through
    /// ProcedureCompleted.
    /// </summary>
    private void FindCharacteristics()
    {
      BleResult registeredResult = BleResult.GeneralError;
      AutoResetEvent responseWaitHandle = new AutoResetEvent(false);
      ReadByTypeResponseHandler findCharacteristicsCommandCompleted =
        new ReadByTypeResponseHandler
        (
          delegate (object s, FindInfoResponse e)
          {
            if (e.Connection != mConnection) { return; }
            // Only a raw result of 0 counts as success; anything else leaves registeredResult at
            // GeneralError.
            if (e.Result == 0)
            {
              registeredResult = BleResult.Success;
            }
            else
            {
              CentralManager.Log.Warn(string.Format("Characteristic discovery failed (Result:{0})", registeredResult));
            }
            responseWaitHandle.Set();
          }
        );
      try
      {
        CentralManager.BGAPIHostInternal.ReadByTypeResponse +=
          findCharacteristicsCommandCompleted;
        CentralManager.Log.Debug
        (
          string.Format
          (
            "Characteristic discovery (Connection:0x{0:X2} StartHandle:0x{1:X4} EndHandle:0x{2:X4})",
            mConnection, Services[mCurrentServiceIndex].ServiceStartHandle,
            Services[mCurrentServiceIndex].ServiceEndHandle
          )
        );
        CentralManager.EnqueuePacket(CentralManager.BGAPIHostInternal.BuildReadByTypeCommand(mConnection,
          Services[mCurrentServiceIndex].ServiceStartHandle, Services[mCurrentServiceIndex].ServiceEndHandle,
          new byte[] { 0x03, 0x28 }), true);
        if (!responseWaitHandle.WaitOne(500))
        {
          CentralManager.Log.Warn("Characteristic discovery response timeout");
          Completed(BleResult.Timeout, null);
        }
        if (registeredResult != BleResult.Success)
        {
          Completed(registeredResult, null);
        }
      }
      finally
      {
        CentralManager.BGAPIHostInternal.ReadByTypeResponse -=
          findCharacteristicsCommandCompleted;
      }
    }

    /// <summary>
    /// Requests every attribute between the current service's start and end handles, so
    /// declarations and values reach DescriptorFound along with descriptors; waits up to 500 ms for
    /// the command response like FindCharacteristics.
    /// </summary>
    private void FindDescriptors()
    {
      BleResult registeredResult = BleResult.GeneralError;
      AutoResetEvent responseWaitHandle = new AutoResetEvent(false);
      FindInformationResponseHandler findDescriptorsCommandCompleted =
        new FindInformationResponseHandler
        (
          delegate (object s, ReadByTypeResponse e)
          {
            if (e.Connection != mConnection) { return; }
            if (e.Result == 0)
            {
              registeredResult = BleResult.Success;
            }
            else
            {
              CentralManager.Log.Warn(string.Format("Descriptor discovery failed (Result:{0})", registeredResult));
            }
            responseWaitHandle.Set();
          }
        );
      try
      {
        CentralManager.BGAPIHostInternal.FindInformationResponse +=
          findDescriptorsCommandCompleted;
        CentralManager.EnqueuePacket(CentralManager.BGAPIHostInternal.BuildFindInformationCommand(mConnection,
          Services[mCurrentServiceIndex].ServiceStartHandle, Services[mCurrentServiceIndex].ServiceEndHandle), true);
        if (!responseWaitHandle.WaitOne(500))
        {
          CentralManager.Log.Warn("Descriptor discovery response timeout");
          Completed(BleResult.Timeout, null);
        }
        if (registeredResult != BleResult.Success)
        {
          Completed(registeredResult, null);
        }
        return;
      }
      finally
      {
        CentralManager.BGAPIHostInternal.FindInformationResponse -=
          findDescriptorsCommandCompleted;
      }
    }

    /// <summary>
    /// Ends the task with Disconnected for the captured connection, or for any connection while
    /// mConnection is 255.
    /// </summary>
    private void Disconnected(object sender, ConnectionUpdateEvent args)
    {
      CentralManager.BGAPIDispatcher.QueueUserWorkItem(delegate
      {
        // If this search is connection specific and the connection ended, actively abort
        if (mConnection != 255 && args.Connection != mConnection) { return; }
        Completed(BleResult.Disconnected, null);
      }, null);
    }

    public override string ToString()
    {
      // Reads the peripheral's current handle rather than mConnection.
      return string.Format("Discover Services (Connection:0x{0:X2})", Peripheral.ConnectionHandle);
    }
  }
}
