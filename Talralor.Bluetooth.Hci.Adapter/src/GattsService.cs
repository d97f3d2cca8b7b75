/*
 * Represents a GATT server service that owns an ordered list of characteristics and a service
 * declaration attribute whose value is the service UUID in little-endian order. Add creates
 * characteristics with defaults filled in and raises Changed so the owner can react to the new
 * layout. AppendAttributes lays out the service declaration followed by each characteristic's
 * attributes on consecutive handles, in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Talralor.Bluetooth.Adapter;

using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.Bluetooth.Hci.Att;

namespace Talralor.Bluetooth.Hci.Adapter
{
    public sealed class GattsService : IGattsService, IDisposable
    {
        private readonly IAdapter adapter;
        private Uuid uuid;
        private readonly IList<IGattsCharacteristic> characteristics;

        private readonly GattDeclarationAttribute serviceDeclaration;
        internal event EventHandler Changed = delegate { };

        public IAdapter Adapter
        {
            get
            {
                return adapter;
            }
        }

        public Uuid Uuid
        {
            get
            {
                return uuid;
            }
            private set
            {
                uuid = value;
            }
        }

        public IList<IGattsCharacteristic> Characteristics
        {
            get
            {
                return characteristics;
            }
        }

        private GattDeclarationAttribute ServiceDeclaration
        {
            get
            {
                return serviceDeclaration;
            }
        }

        internal GattsService(IAdapter owner, Uuid serviceUuid)
        {
            adapter = owner;
            Uuid = serviceUuid;
            characteristics = new List<IGattsCharacteristic>();
            serviceDeclaration = new GattDeclarationAttribute(0, new Uuid("2800"), Uuid.GetData(Endianness.Little), CharacteristicProperties.Read);
        }

        /// <summary>
        /// A null initial value becomes an empty array and null permissions become
        /// ConnectionSecurity(1, 1). Changed is raised after the characteristic is in the list.
        /// </summary>
        public IGattsCharacteristic Add(Uuid uuid, CharacteristicProperties properties, ConnectionSecurity readPermission, ConnectionSecurity writePermission, byte[] initialValue, int maxValueLength)
        {
            if (initialValue == null)
            {
                initialValue = new byte[0];
            }
            if (readPermission == null)
            {
                readPermission = new ConnectionSecurity(1, 1);
            }
            if (writePermission == null)
            {
                writePermission = new ConnectionSecurity(1, 1);
            }
            if (maxValueLength == 0)
            {
                maxValueLength = initialValue.Length;
            }
            var characteristic = new GattsCharacteristic(this, uuid, properties, readPermission, writePermission, initialValue);
            Characteristics.Add(characteristic);
            Changed(this, EventArgs.Empty);
            return characteristic;
        }

        /// <summary>
        /// Returns the first characteristic added with a matching UUID, or null when none matches.
        /// </summary>
        public IGattsCharacteristic Find(Uuid uuid)
        {
            return Characteristics.FirstOrDefault(characteristic => characteristic.Uuid.Equals(uuid));
        }

        /// <summary>
        /// Starting at handle 0 with one characteristic that has a descriptor: service declaration
        /// 1, then 2, 3 and 4, and the group end becomes 4.
        /// </summary>
        internal void AppendAttributes(IList<GattCharacteristic> attributes, ref ushort handle)
        {
            handle++;
            ServiceDeclaration.SetHandle(handle);
            attributes.Add(ServiceDeclaration);

            foreach (var c in Characteristics)
            {
                var characteristic = c as GattsCharacteristic;
                if (characteristic != null)
                {
                    characteristic.AppendAttributes(attributes, ref handle);
                }
            }

            ServiceDeclaration.EndGroupHandle = handle;
        }

        /// <summary>
        /// Disposes every characteristic so each one detaches from its value attribute's events.
        /// </summary>
        public void Dispose()
        {
            foreach (var c in Characteristics)
            {
                ((IDisposable)c).Dispose();
            }
        }
    }
}
