/*
 * Wraps one characteristic registered in the SoftDevice's GATT server. The constructor registers
 * it and sets its initial value, then subscribes to SoftDevice events. After that, SetValue pushes
 * new values to the stack and to subscribed peers, and incoming writes update the cached value and
 * raise Written. HandleSoftdeviceHvx retries a notification or indication while the stack reports
 * exhausted resources. Dispose removes the event subscription the constructor added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.Bluetooth.Connectivity.Transport;
using Talralor.Bluetooth.Connectivity.S132v7;
using Talralor.Bluetooth.Connectivity.S132v7.Gap;
using Talralor.Bluetooth.Connectivity.S132v7.Gatt;
using Talralor.Bluetooth.Connectivity.S132v7.Gatts;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.Adapter.S132v7
{
    public sealed class GattsCharacteristic : IGattsCharacteristic, IDisposable
    {
        /// <summary>
        /// 0xFFFF used as a connection handle in BleGattsValueSet writes the attribute's stored
        /// value without targeting a peer. As a CCCD handle, it marks that no CCCD was created.
        /// </summary>
        private const ushort ConnectionHandleInvalid = 0xFFFF;
        private const ushort CccdHandleInvalid = 0xFFFF;
        private const byte CccdNotificationBit = 0x01;
        private const byte CccdIndicationBit = 0x02;

        private readonly IGattsService _service;
        private readonly Uuid _uuid;
        private readonly CharacteristicProperties _properties;
        private readonly ConnectionSecurity _readPermission;
        private readonly ConnectionSecurity _writePermission;

        /// <summary>
        /// Holds the last value set locally or written by a peer. It is the array reference that
        /// was passed in, not a copy.
        /// </summary>
        private byte[] _value;
        private readonly BleGattsCharHandles _handles;

        public IGattsService Service
        {
            get { return this._service; }
        }

        public Uuid Uuid
        {
            get { return this._uuid; }
        }

        public CharacteristicProperties Properties
        {
            get { return this._properties; }
        }

        public ConnectionSecurity ReadPermission
        {
            get { return this._readPermission; }
        }

        public ConnectionSecurity WritePermission
        {
            get { return this._writePermission; }
        }

        public ushort HandleValue
        {
            get { return this._handles.ValueHandle; }
        }

        public ushort HandleCccd
        {
            // Reports 0 instead of 0xFFFF when the characteristic has no CCCD, for example when it
            // has neither Notify nor Indicate.
            get { return this._handles.CccdHandle != CccdHandleInvalid ? this._handles.CccdHandle : (ushort)0; }
        }

        private Adapter Adapter
        {
            get { return (Adapter)this.Service.Adapter; }
        }

        public event EventHandler<GattsCharacteristicWrittenEventArgs> Written = (sender, e) => { };

        internal GattsCharacteristic(GattsService service, Uuid uuid, CharacteristicProperties properties,
            ConnectionSecurity readPermission, ConnectionSecurity writePermission, byte[] initialValue, ushort maxValueLength)
        {
            this._service = service;
            this._uuid = uuid;
            this._properties = properties;
            this._readPermission = readPermission;
            this._writePermission = writePermission;

            // The library flag Write is mapped to the stack's WriteWithoutResponse, and
            // WriteWithResponse is mapped to the stack's Write.
            BleGattsCharMd charMd = new BleGattsCharMd
            {
                CharProps = new BleGattCharProps
                {
                    Read = properties.HasFlag(CharacteristicProperties.Read),
                    Write = properties.HasFlag(CharacteristicProperties.WriteWithResponse),
                    Notify = properties.HasFlag(CharacteristicProperties.Notify),
                    Indicate = properties.HasFlag(CharacteristicProperties.Indicate),
                    WriteWithoutResponse = properties.HasFlag(CharacteristicProperties.Write),
                },
                CharExtProps = new BleGattCharExtProps(),
            };

            // A CCCD is only described when peers can subscribe. Anyone may read it with security
            // (1,1), but writing it (subscribing) requires the characteristic's write permission.
            if (charMd.CharProps.Notify || charMd.CharProps.Indicate)
            {
                charMd.CccdMd = new BleGattsAttrMd
                {
                    ReadPermission = new BleGapConnSecMode(1, 1),
                    WritePermission = new BleGapConnSecMode((byte)writePermission.Mode, (byte)writePermission.Level),
                };
            }

            // Read or write access that the properties do not grant gets mode/level (0,0).
            // VariableLength lets stored values be shorter than MaxLength.
            BleGattsAttr valueAttr = new BleGattsAttr
            {
                Uuid = this.Adapter.RegisterSoftdeviceUuid(uuid),
                MaxLength = maxValueLength,
                AttrMd = new BleGattsAttrMd
                {
                    ReadPermission =
                        properties.HasFlag(CharacteristicProperties.Read)
                            ? new BleGapConnSecMode((byte)readPermission.Mode, (byte)readPermission.Level)
                            : new BleGapConnSecMode(0, 0),
                    WritePermission =
                        (properties.HasFlag(CharacteristicProperties.Write) ||
                         properties.HasFlag(CharacteristicProperties.WriteWithResponse))
                            ? new BleGapConnSecMode((byte)writePermission.Mode, (byte)writePermission.Level)
                            : new BleGapConnSecMode(0, 0),
                    VariableLength = true,
                }
            };

            // The stack fills _handles with the value and CCCD handles that HandleValue and
            // HandleCccd read.
            Result addResult = this.Adapter.Softdevice.BleGattsCharacteristicAdd(service.ServiceHandle, charMd, valueAttr, out this._handles);
            if (addResult != Result.Success)
            {
                throw new SoftdeviceException("BleGattsCharacteristicAdd", addResult);
            }

            addResult = this.Adapter.Softdevice.BleGattsValueSet(ConnectionHandleInvalid, this.HandleValue, 0, initialValue);
            if (addResult != Result.Success)
            {
                throw new SoftdeviceException("BleGattsValueSet", addResult);
            }

            this._value = initialValue;

            // The subscription happens last, so a constructor that throws leaves no handler
            // attached to the SoftDevice.
            this.Adapter.Softdevice.EventReceived += this.HandleSoftdeviceEvent;
        }

        public void SetValue(byte[] data, IList<IConnection> connections)
        {
            // update value handle first for notifications/indications
            Result setValueResult = this.Adapter.Softdevice.BleGattsValueSet(ConnectionHandleInvalid, this.HandleValue, 0, data);
            if (setValueResult != Result.Success)
            {
                throw new SoftdeviceException("BleGattsValueSet", setValueResult);
            }

            this._value = data;

            // A null list means every connection currently known to the adapter.
            if (connections == null)
            {
                connections = this.Adapter.Connections;
            }

            if (connections.Count > 0)
            {
                foreach (IConnection conn in connections)
                {
                    // Note Connection possibly invalid/disconnected if not existing in adapter.Connections or having IsDisconnected set (should usually be in sync)
                    if (this.Adapter.Connections.Contains(conn) && !conn.IsDisconnected)
                    {
                        // Read CCCD (value is 2 bytes little endian, notify/indicate bits are in the first/LSB byte)
                        byte[] cccdValue = null;
                        // The 2-byte CCCD read is per connection, since each peer subscribes
                        // separately. If the read fails, that peer is skipped without an error.
                        if (this.Adapter.Softdevice.BleGattsValueGet(conn.Handle, this.HandleCccd, 0, 2, out cccdValue) == Result.Success)
                        {
                            // Both checks run independently. A CCCD of 0x03 on a characteristic
                            // with both Notify and Indicate sends a notification and then an
                            // indication to the same peer.
                            if (this.Properties.HasFlag(CharacteristicProperties.Notify) && (cccdValue[0] & CccdNotificationBit) != 0)
                            {
                                this.HandleSoftdeviceHvx(conn.Handle,
                                    new BleGattsHvxParams
                                    {
                                        Handle = this.HandleValue,
                                        Offset = 0,
                                        Value = data,
                                        Type = BleGattHvx.Notification,
                                    }
                                );
                            }

                            if (this.Properties.HasFlag(CharacteristicProperties.Indicate) && (cccdValue[0] & CccdIndicationBit) != 0)
                            {
                                // Indications are blocking! (wait for HVC event)
                                ((BleConnection) conn).BlockingTask<BleGattsEvtHvc>(() => this.HandleSoftdeviceHvx(conn.Handle,
                                        new BleGattsHvxParams
                                        {
                                            Handle = this.HandleValue,
                                            Offset = 0,
                                            Value = data,
                                            Type = BleGattHvx.Indication,
                                        }), BleEventId.GattsHvc, CancellationToken.None);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends one notification or indication and returns once the stack accepts it or the peer
        /// disconnects. Other failures throw SoftdeviceException.
        /// </summary>
        private void HandleSoftdeviceHvx(ushort connHandle, BleGattsHvxParams hvxParams)
        {
            AutoResetEvent resourceAvailableEvent = new AutoResetEvent(false);
            AutoResetEvent disconnectedEvent = new AutoResetEvent(false);
            // This is the connection whose events wake the waits below.
            ushort hvcEventHandle = connHandle;

            // Connection events for other handles are dropped. Events that are not connection
            // events still reach the id checks.
            EventHandler<BleEventReceivedEventArgs> eventHandler = (sender, eventArgs) =>
            {
                BleConnEvt connEvt = eventArgs.Event as BleConnEvt;
                if (connEvt != null && connEvt.ConnectionHandle != hvcEventHandle)
                {
                    return;
                }
                if (eventArgs.Event.EventId == BleEventId.GattsHvnTxComplete)
                {
                    resourceAvailableEvent.Set();
                }
                else if (eventArgs.Event.EventId == BleEventId.GapDisconnected)
                {
                    disconnectedEvent.Set();
                }
            };

            try
            {
                // The handler is subscribed before the first send. A TX-complete arriving between
                // a failed send and the wait then stays latched in the AutoResetEvent and is not
                // lost.
                this.Adapter.Softdevice.EventReceived += eventHandler;

                while (true)
                {
                    Result hvxResult = this.Adapter.Softdevice.BleGattsHvx(hvcEventHandle, hvxParams);
                    if (hvxResult == Result.Success)
                    {
                        break;
                    }
                    // Only ResourcesExceeded is retried. Any other error ends the loop with an
                    // exception.
                    if (hvxResult != Result.ResourcesExceeded)
                    {
                        throw new SoftdeviceException("BleGattsHvx", hvxResult);
                    }

                    // wait until resources are available again or the connection is lost
                    WaitHandle[] waitHandles = {disconnectedEvent, resourceAvailableEvent};
                    const int TimeOut = 10 /*ms*/;

                    // On a 10 ms timeout, WaitAny returns WaitTimeout, which fails the range
                    // check, so the loop simply retries the send.
                    int index = WaitHandle.WaitAny(waitHandles, TimeOut);
                    if (index >= 0 && index < waitHandles.Length && waitHandles[index] == disconnectedEvent)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // The temporary handler is removed on success, disconnect or exception alike.
                this.Adapter.Softdevice.EventReceived -= eventHandler;
            }
        }

        public byte[] GetValue()
        {
            return this._value;
        }

        private void HandleSoftdeviceEvent(object sender, BleEventReceivedEventArgs args)
        {
            // Only writes to the value handle count. Writes to the CCCD carry a different
            // attribute handle and are ignored here.
            if (args.Event.EventId == BleEventId.GattsRw)
            {
                BleGattsEvtWrite evt = args.Event as BleGattsEvtWrite;
                if (evt != null && evt.AttributeHandle == this.HandleValue)
                {
                    this._value = evt.Data;
                    // A WriteCmd is reported as WithoutResponse. Every other write operation is
                    // reported as WithResponse.
                    this.Written.TriggerEvent(this, new GattsCharacteristicWrittenEventArgs(evt.Data, evt.Operation == BleGattsOp.WriteCmd ? WriteType.WithoutResponse : WriteType.WithResponse));
                }
            }
        }

        public void Dispose()
        {
            this.Adapter.Softdevice.EventReceived -= this.HandleSoftdeviceEvent;
        }
    }
}
