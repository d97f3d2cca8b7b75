namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.System
{
    using global::System;

    /// <summary>
    /// Immutable carrier for connection parameters; the fields are readonly, so handlers see the
    /// values exactly as given to the constructor and cannot change them.
    /// </summary>
    internal sealed class ConnectionParamsEventArgs : EventArgs
    {
        internal ConnectionParamsEventArgs(ushort minInterval, ushort maxInterval, ushort latency, ushort timeout, ushort handle, byte flags, byte mode)
        {
            MinInterval = minInterval;
            MaxInterval = maxInterval;
            Latency = latency;
            Timeout = timeout;
            Handle = handle;
            Flags = flags;
            Mode = mode;
        }

        internal readonly ushort MinInterval;

        internal readonly ushort MaxInterval;

        internal readonly ushort Latency;

        internal readonly ushort Timeout;

        internal readonly ushort Handle;

        internal readonly byte Flags;

        internal readonly byte Mode;
    }

    internal sealed class StatusDataEventArgs : EventArgs
    {
        internal StatusDataEventArgs(byte status, byte[] data)
        {
            Status = status;
            // The array reference is stored as passed, not copied, so later writes to the caller's
            // buffer show up in Data.
            Data = data;
        }

        internal readonly byte Status;

        internal readonly byte[] Data;
    }

    internal sealed class CharacteristicDataEventArgs : EventArgs
    {
        internal CharacteristicDataEventArgs(byte[] data, byte flags)
        {
            // Same as StatusDataEventArgs: no copy is made and null is not rejected, so handlers
            // should allow for a null or empty array.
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
            // The payload array is stored by reference, not copied, and null passes through
            // unchecked.
            Payload = payload;
            Flags = flags;
        }

        internal readonly byte[] Payload;

        internal readonly byte Flags;
    }

    /// <summary>
    /// Carries no data; raising the event is itself the whole message.
    /// </summary>
    internal sealed class SignalEventArgs : EventArgs
    {
        internal SignalEventArgs()
        {
        }
    }

    internal sealed class PairEventArgs : EventArgs
    {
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
        /// <summary>
        /// All three values are single bytes taken as given, with no range check.
        /// </summary>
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
