/*
 * Describes the local GATT server of an adapter. Add creates a service by Uuid, the service's own
 * Add creates characteristics, and Find looks either up by Uuid.
 */
using System.Collections.Generic;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Adapter
{
    public interface IGatts
    {
        IAdapter Adapter { get; }
        IList<IGattsService> Services { get; }
        ILog Log { get; }

        IGattsService Add(Uuid uuid);
        IGattsService Find(Uuid uuid);
    }

    public interface IGattsService : System.IDisposable
    {
        IAdapter Adapter { get; }
        Uuid Uuid { get; }
        IList<IGattsCharacteristic> Characteristics { get; }

        /// <summary>
        /// readPermission and writePermission reuse ConnectionSecurity, the type that
        /// IConnection.Security reports. maxValueLength is given separately from initialValue's
        /// length.
        /// </summary>
        IGattsCharacteristic Add(Uuid uuid, CharacteristicProperties properties, ConnectionSecurity readPermission, ConnectionSecurity writePermission, byte[] initialValue, int maxValueLength);
        IGattsCharacteristic Find(Uuid uuid);
    }

    public interface IGattsCharacteristic : System.IDisposable
    {
        IGattsService Service { get; }
        Uuid Uuid { get; }
        CharacteristicProperties Properties { get; }
        ConnectionSecurity ReadPermission { get; }
        ConnectionSecurity WritePermission { get; }
        ushort HandleValue { get; }
        ushort HandleCccd { get; }

        event System.EventHandler<GattsCharacteristicWrittenEventArgs> Written;

        /// <summary>
        /// updateConnections is optional and defaults to null.
        /// </summary>
        void SetValue(byte[] data, IList<IConnection> updateConnections = null);
        byte[] GetValue();
    }
}
