/*
 * Holds the values raised with events as seven small sealed EventArgs subclasses. Each has an
 * internal constructor that copies its arguments into readonly fields. No class has methods or
 * shared state. A raiser builds one instance per event, and handlers read its fields.
 * SignalEventArgs holds no values, so only its type carries meaning.
 */
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.System
{
    using global::System;

    /// <summary>
    /// Immutable carrier for the version values of a get info reply; the fields are readonly, so
    /// handlers see the values exactly as given to the constructor and cannot change them.
    /// </summary>
    internal sealed class ConnectionParamsEventArgs : EventArgs
    {
        /// <summary>
        /// The five ushort parameters share a type and the two bytes share a type. Swapped
        /// arguments within either group compile without error, so callers must keep this exact
        /// order.
        /// </summary>
        internal ConnectionParamsEventArgs(ushort major, ushort minor, ushort patch, ushort build, ushort linkLayerVersion, byte protocolVersion, byte hardware)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            Build = build;
            LinkLayerVersion = linkLayerVersion;
            ProtocolVersion = protocolVersion;
            Hardware = hardware;
        }

        internal readonly ushort Major;

        internal readonly ushort Minor;

        internal readonly ushort Patch;

        internal readonly ushort Build;

        internal readonly ushort LinkLayerVersion;

        internal readonly byte ProtocolVersion;

        internal readonly byte Hardware;
    }

    internal sealed class StatusDataEventArgs : EventArgs
    {
        internal StatusDataEventArgs(byte status, byte[] data)
        {
            Status = status;
            // The array reference is stored as given, not copied. Readonly stops the field being
            // reassigned, but the caller and every handler still share the same elements and can
            // change them.
            Data = data;
        }

        internal readonly byte Status;

        internal readonly byte[] Data;
    }

    internal sealed class CharacteristicDataEventArgs : EventArgs
    {
        internal CharacteristicDataEventArgs(byte[] data, byte flags)
        {
            Data = data;
            Flags = flags;
        }

        internal readonly byte[] Data;

        internal readonly byte Flags;
    }

    internal sealed class PayloadEventArgs : EventArgs
    {
        internal PayloadEventArgs(byte[] payload, byte flags)
        {
            // As with Data above, the payload array is shared with the caller, not copied.
            Payload = payload;
            Flags = flags;
        }

        internal readonly byte[] Payload;

        internal readonly byte Flags;
    }

    internal sealed class SignalEventArgs : EventArgs
    {
        internal SignalEventArgs()
        {
        }
    }

    internal sealed class PairEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are bytes, so only argument position decides which becomes First and which
        /// becomes Second.
        /// </summary>
        internal PairEventArgs(byte first, byte second)
        {
            First = first;
            Second = second;
        }

        internal readonly byte First;

        internal readonly byte Second;
    }

    internal sealed class StatusEventArgs : EventArgs
    {
        internal StatusEventArgs(byte code, byte index, byte level)
        {
            Code = code;
            Index = index;
            Level = level;
        }

        internal readonly byte Code;

        internal readonly byte Index;

        internal readonly byte Level;
    }
}
