/*
 * Models one GATT server characteristic as a group of attributes: a declaration, a value attribute
 * and, when notify or indicate is allowed, a client configuration descriptor. The constructor
 * builds these with handle 0, and AppendAttributes later gives them consecutive handles and
 * patches the value handle into the declaration, so handles are only meaningful after that call.
 * SetValue stores the new value and pushes it to connected clients whose descriptor bits enable
 * it. Writes from clients arrive through the value attribute's Written event, update the stored
 * value and are re-raised as this object's Written event.
 */
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.Bluetooth.Hci.Att;
using Talralor.DotNETLibrary.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talralor.Bluetooth.Hci.Adapter
{
    public sealed class GattsCharacteristic : IGattsCharacteristic, IDisposable
    {
        private readonly IGattsService service;
        private readonly Uuid uuid;
        private readonly CharacteristicProperties properties;
        private readonly ConnectionSecurity readPermission;
        private readonly ConnectionSecurity writePermission;

        private readonly GattDeclarationAttribute declarationAttribute;
        private readonly GattCharacteristic valueAttribute;
        private readonly GattCharacteristic cccdAttribute;

        public IGattsService Service
        {
            get
            {
                return service;
            }
        }

        public Uuid Uuid
        {
            get
            {
                return uuid;
            }
        }

        public CharacteristicProperties Properties
        {
            get
            {
                return properties;
            }
        }

        public ConnectionSecurity ReadPermission
        {
            get
            {
                return readPermission;
            }
        }

        public ConnectionSecurity WritePermission
        {
            get
            {
                return writePermission;
            }
        }

        public ushort HandleValue
        {
            get
            {
                return ValueAttribute.Handle;
            }
        }

        /// <summary>
        /// Returns 0 when the characteristic has neither Notify nor Indicate, because no descriptor
        /// exists then.
        /// </summary>
        public ushort HandleCccd
        {
            get
            {
                var cccd = CccdAttribute;
                if (cccd == null)
                {
                    return 0;
                }
                return cccd.Handle;
            }
        }

        private GattDeclarationAttribute DeclarationAttribute
        {
            get
            {
                return declarationAttribute;
            }
        }

        private GattCharacteristic ValueAttribute
        {
            get
            {
                return valueAttribute;
            }
        }

        private GattCharacteristic CccdAttribute
        {
            get
            {
                return cccdAttribute;
            }
        }

        private Adapter OwnerAdapter
        {
            get
            {
                return (Adapter)Service.Adapter;
            }
        }

        private HostController HostController
        {
            get
            {
                return ((Adapter)Service.Adapter).HostController;
            }
        }

        public event EventHandler<GattsCharacteristicWrittenEventArgs> Written = delegate { };

        internal GattsCharacteristic(GattsService parent, Uuid characteristicUuid, CharacteristicProperties characteristicProperties, ConnectionSecurity readSecurity, ConnectionSecurity writeSecurity, byte[] initialValue)
        {
            service = parent;
            uuid = characteristicUuid;
            properties = characteristicProperties;
            readPermission = readSecurity;
            writePermission = writeSecurity;

            // Declaration layout is one properties byte, a two-byte little-endian value handle,
            // then the UUID bytes; a 2-byte UUID gives 1 + 2 + 2 = 5 bytes. The handle is written
            // as 0 here and filled in by AppendAttributes.
            var declarationValue = new byte[1 + 2 + characteristicUuid.Length];
            declarationValue[0] = (byte)characteristicProperties;
            BufferAccess.WriteUInt16LittleEndian(0, declarationValue, 1);
            Array.Copy(characteristicUuid.GetData(Endianness.Little), 0, declarationValue, 3, characteristicUuid.Length);
            declarationAttribute = new GattDeclarationAttribute(0, new Uuid("2803"), declarationValue, CharacteristicProperties.Read);
            valueAttribute = new GattCharacteristic(0, characteristicUuid, initialValue, characteristicProperties, ReadPermission, WritePermission);

            ValueAttribute.Written += OnValueWritten;

            if (characteristicProperties.HasFlag(CharacteristicProperties.Notify) || characteristicProperties.HasFlag(CharacteristicProperties.Indicate))
            {
                // Starts as two zero bytes, so notifications and indications are off until a client
                // writes the descriptor.
                cccdAttribute = new GattCharacteristic(0, new Uuid("2902"), new byte[2], CharacteristicProperties.Read | CharacteristicProperties.WriteWithoutResponse | CharacteristicProperties.Write, ReadPermission, WritePermission);
            }
        }

        /// <summary>
        /// Stores the value before sending, so clients reading later see the same data. A null list
        /// means every current adapter connection. Notifications go out when Notify is set and
        /// descriptor bit 0 is on, indications when Indicate is set and bit 1 is on; both may be
        /// sent for one call. Connections no longer in the adapter's list are skipped.
        /// </summary>
        public void SetValue(byte[] data, IList<IConnection> connections)
        {
            ValueAttribute.Value = data;

            if (connections == null)
            {
                connections = OwnerAdapter.Connections;
            }

            if (connections.Count > 0)
            {
                // The Notify flag check comes first, so the descriptor is only read when it
                // exists.
                if (Properties.HasFlag(CharacteristicProperties.Notify) && (CccdAttribute.Value[0] & 0x01) != 0)
                {
                    foreach (var connection in connections)
                    {
                        if (OwnerAdapter.Connections.Contains(connection))
                        {
                            Adapter.InvokeAndTranslate(delegate() { HostController.AttNotification(connection.Handle, ValueAttribute.Handle, data); }, true);
                        }
                    }
                }
                if (Properties.HasFlag(CharacteristicProperties.Indicate) && (CccdAttribute.Value[0] & 0x02) != 0)
                {
                    foreach (var connection in connections)
                    {
                        if (OwnerAdapter.Connections.Contains(connection))
                        {
                            ((HciConnection)connection).WaitForEvent<AttHandleValueConfirmationEvent>(delegate
                            {
                                if (!connection.IsDisconnected)
                                {
                                    Adapter.InvokeAndTranslate(delegate() { HostController.AttIndication(connection.Handle, ValueAttribute.Handle, data); }, true);
                                }
                            }, BleEventId.AttHandleValueConfirmation, System.Threading.CancellationToken.None);
                        }
                    }
                }
            }
        }

        public byte[] GetValue()
        {
            return ValueAttribute.Value;
        }

        /// <summary>
        /// Takes the last used handle and advances it once per attribute added. Starting at 10:
        /// declaration 11, value 12, descriptor 13, the declaration stores 12 as its value handle
        /// and 13 as its group end; without a descriptor the end is 12.
        /// </summary>
        internal void AppendAttributes(IList<GattCharacteristic> attributes, ref ushort handle)
        {
            handle++;
            DeclarationAttribute.SetHandle(handle);
            BufferAccess.WriteUInt16LittleEndian((ushort)(handle + 1), DeclarationAttribute.Value, 1);
            attributes.Add(DeclarationAttribute);

            handle++;
            ValueAttribute.SetHandle(handle);
            attributes.Add(ValueAttribute);

            if (CccdAttribute != null)
            {
                handle++;
                CccdAttribute.SetHandle(handle);
                attributes.Add(CccdAttribute);
            }

            DeclarationAttribute.EndGroupHandle = handle;
        }

        /// <summary>
        /// Keeps the stored value in step with the client's write before subscribers are told, so
        /// GetValue in a handler returns the written payload.
        /// </summary>
        private void OnValueWritten(object sender, CharacteristicWrittenEventArgs e)
        {
            ValueAttribute.Value = e.Payload;
            OwnerAdapter.RaiseEvent(Written, this, new GattsCharacteristicWrittenEventArgs(e.Payload, e.WriteType));
        }

        /// <summary>
        /// Detaches from the value attribute so it stops calling back into this object.
        /// </summary>
        public void Dispose()
        {
            ValueAttribute.Written -= OnValueWritten;
        }
    }

    /// <summary>
    /// Declaration attribute that also records the last handle of the group it opens; it is built
    /// with null read and write permissions and its group end stays 0 until handles are assigned.
    /// </summary>
    internal class GattDeclarationAttribute : GattCharacteristic
    {
        private ushort endGroupHandle;

        public ushort EndGroupHandle
        {
            get
            {
                return endGroupHandle;
            }
            set
            {
                endGroupHandle = value;
            }
        }

        public GattDeclarationAttribute(ushort handle, Uuid attributeUuid, byte[] value, CharacteristicProperties attributeProperties)
            : base(handle, attributeUuid, value, attributeProperties, null, null)
        {
            EndGroupHandle = 0;
        }
    }
}
