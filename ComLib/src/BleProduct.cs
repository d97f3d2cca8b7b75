using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ComLib.DataPoint;
using ComLib.EventStorage;
using ComLib.Frame;
using ComLib.Protocol;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Service.DFU;
using Talralor.BleLibrary.Service.DFU.Basic;
using Talralor.Bluetooth.Core.Gap;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using BleUuid = Talralor.Bluetooth.Core.Uuid;

namespace ComLib
{
    /// <summary>
    /// A product reached over Bluetooth Low Energy. It advertises <see cref="ServiceUuid"/> and, as
    /// manufacturer specific data, company id (16 bits), device series, device variant, device number
    /// (32 bits), advertising flags (16 bits), sensor state and optionally its unique id (32 bits), all
    /// little endian. In recovery mode its bootloader advertises the DFU service instead.
    /// A session runs <see cref="FrameHandler"/> over <see cref="HdlcFlowControl"/> over
    /// <see cref="CobsFraming"/> (CRC-16/CCITT-FALSE, little endian) over the GATT pipe of the service's
    /// write and notify characteristics. The product's UUIDs are not part of this source; these are
    /// chosen.
    /// </summary>
    internal class BleProduct : IBleProduct
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BleProduct));

        internal static readonly BleUuid ServiceUuid = new BleUuid("5c3a0001-7b9e-4d2f-9a61-3e8f2b4c1d70");
        internal static readonly BleUuid WriteCharacteristicUuid = new BleUuid("5c3a0002-7b9e-4d2f-9a61-3e8f2b4c1d70");
        internal static readonly BleUuid NotifyCharacteristicUuid = new BleUuid("5c3a0003-7b9e-4d2f-9a61-3e8f2b4c1d70");
        internal static readonly BleUuid RecoveryServiceUuid = new BleUuid(new DfuServiceDefinition().ServiceUuid);

        private readonly ICentral central;
        private readonly IDataExchange openLink;
        private readonly DataPointManager dataPointManager = new DataPointManager();
        private readonly EventStorageManager eventStorageManager = new EventStorageManager();
        private IPeripheral peripheral;
        private PeripheralDiscoveredEventArgs discovered;
        private IDataExchange link;
        private CobsFraming cobsFraming;
        private HdlcFlowControl hdlcFlowControl;
        private FrameHandler frameHandler;
        private ConnectionState connectionState;
        private ushort flagsWord;

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged = delegate { };
        public event EventHandler<RssiUpdatedEventArgs> RssiUpdated = delegate { };
        public event EventHandler<SensorStateChangedEventArgs> SensorStateChanged = delegate { };
        public event EventHandler<AdvertisingFlagsChangedEventArgs> AdvertisingFlagsChanged = delegate { };
        public event EventHandler<ParameterChangedEventArgs> ParameterChanged = delegate { };
        public event EventHandler<OtaProgressEventArgs> OtaProgress = delegate { };
        public event EventHandler<OtaCompletedEventArgs> OtaCompleted = delegate { };

        internal BleProduct(ICentral central, PeripheralDiscoveredEventArgs args)
        {
            this.central = central;
            Uuid = args.Uuid.ToString();
            Flags = new AdvertisingFlags(0);
            Update(args);
        }

        /// <summary>
        /// A product whose byte pipe is already open (<paramref name="link"/> takes the place of the
        /// GATT pipe): Establish and Teardown run the session only.
        /// </summary>
        internal BleProduct(IDataExchange link)
        {
            openLink = link;
            Flags = new AdvertisingFlags(0);
        }

        public string Name { get; private set; }

        public string Uuid { get; }

        public byte DeviceSeries { get; private set; }

        public byte DeviceVariant { get; private set; }

        public int DeviceNumber { get; private set; }

        public uint? DeviceUniqueId { get; private set; }

        public AdvertisingFlags Flags { get; }

        public byte SensorState { get; private set; }

        public int Rssi { get; private set; }

        public bool IsInRecoveryMode { get; private set; }

        public ConnectionState ConnectionState
        {
            get { return connectionState; }
            private set
            {
                var oldValue = connectionState;
                connectionState = value;
                ConnectionStateChanged(this, new ConnectionStateChangedEventArgs(oldValue, value));
            }
        }

        public IList<IDataPointDefinition> DataPointDefinitionList => dataPointManager.DataPointDefinitionList;

        public IList<IEventStorage> EventStorageList => eventStorageManager.EventStorageList;

        internal FrameHandler FrameHandler => frameHandler;

        /// <summary>
        /// True if the advertising shows a product or a product's bootloader.
        /// </summary>
        internal static bool IsProduct(AdvertiseInfoList advertising)
        {
            return advertising != null && (advertising.CheckService(ServiceUuid) || advertising.CheckService(RecoveryServiceUuid));
        }

        /// <summary>
        /// Takes the values of a new advertising report of this product.
        /// </summary>
        internal void Update(PeripheralDiscoveredEventArgs args)
        {
            discovered = args;
            Name = args.Name ?? Name;
            IsInRecoveryMode = args.AdvertiseInfoList.CheckService(RecoveryServiceUuid);
            var data = args.AdvertiseInfoList.Find(AdvertiseInfoType.ManufacturerSpecificData)?.Data;
            if (data != null && data.Length >= 11)
            {
                DeviceSeries = data[2];
                DeviceVariant = data[3];
                DeviceNumber = BufferAccess.ReadInt32LittleEndian(data, 4);
                DeviceUniqueId = data.Length >= 15 ? BufferAccess.ReadUInt32LittleEndian(data, 11) : (uint?)null;
                var flags = BufferAccess.ReadUInt16LittleEndian(data, 8);
                if (flags != flagsWord)
                {
                    flagsWord = flags;
                    Flags.Update(flags);
                    AdvertisingFlagsChanged(this, new AdvertisingFlagsChangedEventArgs(Flags));
                }
                if (SensorState != data[10])
                {
                    SensorState = data[10];
                    SensorStateChanged(this, new SensorStateChangedEventArgs(SensorState));
                }
            }
            Rssi = args.Rssi;
            RssiUpdated(this, new RssiUpdatedEventArgs(Rssi));
        }

        public Task EstablishAsync(CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => Establish(token));
        }

        /// <summary>
        /// Connects, discovers the product service, opens the session (SABM) and takes the data point
        /// and event storage inventories.
        /// </summary>
        public void Establish(CancellationToken token = default(CancellationToken))
        {
            try
            {
                if (openLink != null)
                {
                    link = openLink;
                }
                else
                {
                    ConnectionState = ConnectionState.EstablishLink;
                    peripheral = peripheral ?? central.CreatePeripheral(discovered);
                    peripheral.Connect(cancellationToken: token);
                    ConnectionState = ConnectionState.DiscoveringServices;
                    peripheral.DiscoverServices(new[] { ServiceUuid }, cancellationToken: token);
                    var write = peripheral.FindCharacteristic(WriteCharacteristicUuid);
                    var notify = peripheral.FindCharacteristic(NotifyCharacteristicUuid);
                    if (write == null || notify == null)
                        throw new ComLibException(ComLibCause.ServiceNotFound, "The product service was not found");
                    link = new GattDataExchange(write, notify);
                }
                ConnectionState = ConnectionState.Initialize;
                cobsFraming = new CobsFraming(link, new Crc16Provider(Crc16Algorithm.CcittFalse, ByteOrder.LittleEndian));
                hdlcFlowControl = new HdlcFlowControl(cobsFraming, new HdlcConfiguration());
                hdlcFlowControl.ConnectionError += HdlcFlowControlOnConnectionError;
                frameHandler = new FrameHandler(hdlcFlowControl, dataPointManager, eventStorageManager);
                frameHandler.ParameterChanged += FrameHandlerOnParameterChanged;
                link.InitializeDataExchange();
                cobsFraming.InitializeDataExchange();
                hdlcFlowControl.InitializeDataExchange();
                frameHandler.DataPointInventory(token);
                frameHandler.EventStorageInventory(token);
                ConnectionState = ConnectionState.Ready;
            }
            catch (Exception e)
            {
                Log.Error("Establish failed: " + e.Message);
                Close();
                throw;
            }
        }

        public Task TeardownAsync(CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => Teardown(token));
        }

        public void Teardown(CancellationToken token = default(CancellationToken))
        {
            ConnectionState = ConnectionState.TearDownLink;
            Close();
        }

        /// <summary>
        /// Ends the session and the BLE link; the product is Idle afterwards.
        /// </summary>
        private void Close()
        {
            CloseSession();
            try
            {
                if (peripheral != null && peripheral.IsConnected)
                    peripheral.Disconnect();
            }
            catch (Exception e)
            {
                Log.Warn("Disconnect failed: " + e.Message);
            }
            ConnectionState = ConnectionState.Idle;
        }

        private void CloseSession()
        {
            if (frameHandler != null)
            {
                frameHandler.ParameterChanged -= FrameHandlerOnParameterChanged;
                frameHandler.Dispose();
                frameHandler = null;
            }
            if (hdlcFlowControl != null)
            {
                hdlcFlowControl.ConnectionError -= HdlcFlowControlOnConnectionError;
                hdlcFlowControl.Dispose();
                hdlcFlowControl = null;
            }
            cobsFraming?.Dispose();
            cobsFraming = null;
            if (link != null && link != openLink)
                link.Dispose();
            link = null;
        }

        private void HdlcFlowControlOnConnectionError(object sender, EventArgs e)
        {
            Log.Error("Session lost: no acknowledge from the product");
            Task.Run(() => Close());
        }

        private void FrameHandlerOnParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            ParameterChanged(this, e);
        }

        private FrameHandler Session
        {
            get
            {
                var handler = frameHandler;
                if (handler == null)
                    throw new ComLibException(ComLibCause.Disconnected, "The product is not connected");
                return handler;
            }
        }

        public Task<IList<IDataPoint>> ReadAsync(IList<DataPointAddress> parameterIdList, CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => Read(parameterIdList, token));
        }

        public IList<IDataPoint> Read(IList<DataPointAddress> parameterIdList, CancellationToken token = default(CancellationToken))
        {
            return Session.Read(parameterIdList, token);
        }

        public Task WriteAsync(IList<IDataPoint> parameterList, CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => Write(parameterList, token));
        }

        public void Write(IList<IDataPoint> parameterList, CancellationToken token = default(CancellationToken))
        {
            Session.Write(parameterList, token);
        }

        public Task EnableParameterNotificationAsync(IList<DataPointAddress> parameterList, CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => EnableParameterNotification(parameterList, token));
        }

        public void EnableParameterNotification(IList<DataPointAddress> parameterList, CancellationToken token = default(CancellationToken))
        {
            Session.EnableParameterNotification(parameterList, token);
        }

        public Task DisableParameterNotificationAsync(IList<DataPointAddress> parameterList, CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => DisableParameterNotification(parameterList, token));
        }

        public void DisableParameterNotification(IList<DataPointAddress> parameterList, CancellationToken token = default(CancellationToken))
        {
            Session.DisableParameterNotification(parameterList, token);
        }

        public Task UnlockAsync(CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() => Unlock(token));
        }

        public void Unlock(CancellationToken token = default(CancellationToken))
        {
            Session.Unlock(token);
        }

        /// <summary>
        /// Hands the DFU image to the BLE library's DFU controller, which updates the product over its
        /// own link; its progress and completion are reported as <see cref="OtaProgress"/> and
        /// <see cref="OtaCompleted"/>.
        /// </summary>
        public async Task UpdateAsync(OtaFile file, OtaOptions options, CancellationToken token = default(CancellationToken))
        {
            var controller = new DfuController();
            var sent = 0;
            controller.Progress += (s, e) =>
            {
                if (e.BytesTotal == 0)
                    return;
                OtaProgress(this, new OtaProgressEventArgs(OtaStatus.Uploading, e.BytesSent, e.BytesTotal, e.BytesSent - sent));
                sent = e.BytesSent;
            };
            controller.Completed += (s, e) => OtaCompleted(this, e.Success ? new OtaCompletedEventArgs() : new OtaCompletedEventArgs(
                e.Failure == DfuFailure.Cancelled ? OtaFailure.Cancelled : e.Failure == DfuFailure.Disconnected ? OtaFailure.Interrupted : OtaFailure.FileTransfer));
            CloseSession();
            peripheral = peripheral ?? central.CreatePeripheral(discovered);
            ConnectionState = ConnectionState.Update;
            try
            {
                await controller.UpdateAsync(peripheral, new DfuFile(new MemoryStream(file.Data)), new DfuOptions(), token);
            }
            finally
            {
                ConnectionState = ConnectionState.Idle;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}) {2}", Name, Uuid, ConnectionState);
        }
    }
}
