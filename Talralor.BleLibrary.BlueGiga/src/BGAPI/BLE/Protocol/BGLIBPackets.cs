/*
 * Defines the raw frame type for the module's serial protocol and the typed argument objects that
 * carry decoded events and responses. BgapiPacket either takes ready-made header fields or splits
 * a byte buffer into a four-byte header and a payload. When parsing, it rejects any buffer whose
 * length does not match the length encoded in the header. CommandPacket and ResponsePacket reuse
 * that parsing and differ only in their runtime type. The remaining classes are EventArgs holders
 * grouped by namespace into event and response families. Their constructors only copy each
 * argument into a field, so any range or consistency checking falls to the code that builds them.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Protocol
{
    /// <summary>
    /// One protocol frame, held as decoded header fields plus payload bytes. It derives from
    /// EventArgs so the same object can be handed straight to event handlers. It is built either
    /// from separate field values or by parsing a byte buffer; all fields are readonly, so a packet
    /// never changes after construction.
    /// </summary>
    internal abstract class BgapiPacket : EventArgs
    {
        /// <summary>
        /// The parsing constructor takes this from bit 7 of header byte 0, so a parsed packet only
        /// ever carries underlying value 0 or 1 here.
        /// </summary>
        internal readonly ProtocolFlagA MessageType;
        /// <summary>
        /// The parsing constructor takes bits 3 to 6 of header byte 0, so a parsed value is always
        /// in the range 0 to 15.
        /// </summary>
        internal readonly ProtocolFlagB Group;
        /// <summary>
        /// An 11-bit value when parsed: the low 3 bits of byte 0 form the high part and byte 1 the
        /// low part, so the largest parsed length is 7 * 256 + 255 = 2047. The field-based
        /// constructor accepts any ushort.
        /// </summary>
        internal readonly ushort PayloadLength;
        internal readonly byte ClassId;
        internal readonly byte CommandCode;
        /// <summary>
        /// The parsing constructor allocates a fresh array of exactly PayloadLength bytes, so the
        /// packet does not share the input buffer. The field-based constructor keeps whatever array
        /// reference it is given.
        /// </summary>
        internal readonly byte[] Payload;

        /// <summary>
        /// Stores the six values without any check. PayloadLength is never compared with
        /// payload.Length, and payload may be null, so the caller must keep the two consistent.
        /// </summary>
        internal BgapiPacket(ProtocolFlagA messageType, ProtocolFlagB group, ushort payloadLength, byte classId, byte commandCode, byte[] payload)
        {
            MessageType = messageType;
            Group = group;
            PayloadLength = payloadLength;
            ClassId = classId;
            CommandCode = commandCode;
            Payload = payload;
        }

        /// <summary>
        /// Parses the frame held in buffer from offset for count bytes. count must cover exactly
        /// one whole frame, because extra trailing bytes are rejected rather than ignored. A caller
        /// reading a stream must therefore cut it into single frames before calling this.
        /// </summary>
        internal BgapiPacket(byte[] buffer, int offset, int count)
        {
            // This runs before any header byte beyond offset is read, so counts 0 to 3 fail here
            // with a plain System.Exception. The test uses count only and does not look at
            // buffer.Length.
            if (count < 4)
            {
                throw new Exception("BGAPI packet must be 4 byte or more long");
            }
            // Worked example: header byte 0x8B is 139; 139 >> 7 is 1, so MessageType is 1. For
            // Group, 139 >> 3 is 17, and 17 & 15 is 1.
            MessageType = (ProtocolFlagA)(buffer[offset] >> 7 & 1);
            Group = (ProtocolFlagB)(buffer[offset] >> 3 & 15);
            // Multiplying by 256 is the same as shifting left by 8. For header bytes 0x8B 0x10,
            // this gives (139 & 7) * 256 + 16 = 3 * 256 + 16 = 784.
            PayloadLength = (ushort)((buffer[offset] & 7) * 256 + buffer[offset + 1]);
            ClassId = buffer[offset + 2];
            CommandCode = buffer[offset + 3];
            // The frame must be exactly header plus payload. With a PayloadLength of 5, only a
            // count of 9 passes; 8 and 10 both throw. Both throws here use the base Exception
            // type, so callers cannot catch a narrower type.
            if (count != 4 + PayloadLength)
            {
                throw new Exception("BGAPI packet has an invalid length");
            }
            // A payload length of 0, with a count of 4, gives an empty array rather than null.
            Payload = new byte[PayloadLength];
            // If buffer holds fewer than offset + 4 + PayloadLength elements, Array.Copy throws
            // ArgumentException here, even though the count check above passed.
            Array.Copy(buffer, offset + 4, Payload, 0, PayloadLength);
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Protocol
{
    /// <summary>
    /// Adds no fields or checks of its own and relies entirely on the base parsing constructor.
    /// Only its runtime type sets it apart from ResponsePacket, so handlers that need to tell the
    /// two apart must test the type.
    /// </summary>
    internal sealed class CommandPacket : BgapiPacket
    {
        internal CommandPacket(byte[] buffer, int offset, int count)
            : base(buffer, offset, count)
        {
        }
    }
    /// <summary>
    /// BgApiEventHub.WritePacket wraps every outgoing buffer in this type and passes it to the
    /// PacketSent handlers before transmitting. A buffer whose header length disagrees with its
    /// size therefore throws in this constructor, and nothing is sent.
    /// </summary>
    internal sealed class ResponsePacket : BgapiPacket
    {
        internal ResponsePacket(byte[] buffer, int offset, int count)
            : base(buffer, offset, count)
        {
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Hardware
{
    /// <summary>
    /// Holds four values as given. Timestamp is a 32-bit unsigned value, while Port, Pin and State
    /// are single bytes from 0 to 255, and none of them is range-checked.
    /// </summary>
    internal sealed class PortStatusEvent : EventArgs
    {
        internal readonly uint Timestamp;
        internal readonly byte Port;
        internal readonly byte Pin;
        internal readonly byte State;
        internal PortStatusEvent(uint timestamp, byte port, byte pin, byte state)
        {
            Timestamp = timestamp;
            Port = port;
            Pin = pin;
            State = state;
        }
    }
    /// <summary>
    /// Carries one raw State byte with no interpretation applied.
    /// </summary>
    internal sealed class SleepStateEvent : EventArgs
    {
        internal readonly byte State;
        internal SleepStateEvent(byte state)
        {
            State = state;
        }
    }
    /// <summary>
    /// Value is a signed 16-bit number, so readings from -32768 to 32767 survive, including
    /// negative ones. AdcResponse, by contrast, keeps its Value as an unsigned byte.
    /// </summary>
    internal sealed class AnalogReadingEvent : EventArgs
    {
        internal readonly byte Channel;
        internal readonly short Value;
        internal AnalogReadingEvent(byte channel, short value)
        {
            Channel = channel;
            Value = value;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.GAP
{
    /// <summary>
    /// Rssi is a signed byte, from -128 to 127. Sender and Data are stored by reference: readonly
    /// fixes the reference but not the array contents, so changes the creator later makes to those
    /// arrays show through this object.
    /// </summary>
    internal sealed class AdvertisementEvent : EventArgs
    {
        internal readonly sbyte Rssi;
        internal readonly byte PacketType;
        internal readonly byte[] Sender;
        internal readonly byte AddressType;
        internal readonly byte Bonding;
        internal readonly byte[] Data;
        internal AdvertisementEvent(sbyte rssi, byte packetType, byte[] sender, byte addressType, byte bonding, byte[] data)
        {
            Rssi = rssi;
            PacketType = packetType;
            Sender = sender;
            AddressType = addressType;
            Bonding = bonding;
            Data = data;
        }
    }
    /// <summary>
    /// Mode and Status are both bytes and share the same parameter order as DiscoverableResponse
    /// and ConnectableResponse.
    /// </summary>
    internal sealed class DiscoveryModeEvent : EventArgs
    {
        internal readonly byte Mode;
        internal readonly byte Status;
        internal DiscoveryModeEvent(byte mode, byte status)
        {
            Mode = mode;
            Status = status;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.SM
{
    /// <summary>
    /// Data is stored by reference and may be null, since the constructor does not check it.
    /// </summary>
    internal sealed class PairingRequestEvent : EventArgs
    {
        internal readonly byte Handle;
        internal readonly byte Flags;
        internal readonly byte[] Data;
        internal PairingRequestEvent(byte handle, byte flags, byte[] data)
        {
            Handle = handle;
            Flags = flags;
            Data = data;
        }
    }
    /// <summary>
    /// Handle is a single byte, while Result is 16 bits wide. PasskeyResponse has exactly the same
    /// shape.
    /// </summary>
    internal sealed class PasskeyRequestEvent : EventArgs
    {
        internal readonly byte Handle;
        internal readonly ushort Result;
        internal PasskeyRequestEvent(byte handle, ushort result)
        {
            Handle = handle;
            Result = result;
        }
    }
    /// <summary>
    /// Passkey is an unsigned 32-bit value, from 0 to 4294967295. No digit count or upper bound is
    /// applied here.
    /// </summary>
    internal sealed class PasskeyDisplayEvent : EventArgs
    {
        internal readonly byte Handle;
        internal readonly uint Passkey;
        internal PasskeyDisplayEvent(byte handle, uint passkey)
        {
            Handle = handle;
            Passkey = passkey;
        }
    }
    /// <summary>
    /// Carries only the handle; the event type itself is the rest of the message.
    /// </summary>
    internal sealed class EncryptionChangedEvent : EventArgs
    {
        internal readonly byte Handle;
        internal EncryptionChangedEvent(byte handle)
        {
            Handle = handle;
        }
    }
    /// <summary>
    /// All four values are raw bytes stored without interpretation. Because the parameters share
    /// one type, swapped arguments would still compile, so keep to the order bond, keySize, mitm,
    /// keys.
    /// </summary>
    internal sealed class BondingResultEvent : EventArgs
    {
        internal readonly byte Bond;
        internal readonly byte KeySize;
        internal readonly byte Mitm;
        internal readonly byte Keys;
        internal BondingResultEvent(byte bond, byte keySize, byte mitm, byte keys)
        {
            Bond = bond;
            KeySize = keySize;
            Mitm = mitm;
            Keys = keys;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.ATTClient
{
    /// <summary>
    /// Connection is a byte, from 0 to 255, while AttributeHandle spans the full 16-bit range, from
    /// 0 to 65535.
    /// </summary>
    internal sealed class ProcedureCompletedEvent : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort AttributeHandle;
        internal ProcedureCompletedEvent(byte connection, ushort attributeHandle)
        {
            Connection = connection;
            AttributeHandle = attributeHandle;
        }
    }
    /// <summary>
    /// Result and CharacteristicHandle are both ushort and sit next to each other in the
    /// constructor, so a swapped pair would compile without error.
    /// </summary>
    internal sealed class FindInformationFoundEvent : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal readonly ushort CharacteristicHandle;
        internal FindInformationFoundEvent(byte connection, ushort result, ushort characteristicHandle)
        {
            Connection = connection;
            Result = result;
            CharacteristicHandle = characteristicHandle;
        }
    }
    /// <summary>
    /// Holds the values of an attribute read. Uuid keeps the caller's array as given.
    /// </summary>
    internal sealed class AttributeReadEvent : EventArgs
    {
        internal readonly byte Connection;
        /// <summary>
        /// Start and End are stored independently; nothing here enforces that Start is less than or
        /// equal to End.
        /// </summary>
        internal readonly ushort Start;
        internal readonly ushort End;
        internal readonly byte[] Uuid;
        internal AttributeReadEvent(byte connection, ushort start, ushort end, byte[] uuid)
        {
            Connection = connection;
            Start = start;
            End = end;
            Uuid = uuid;
        }
    }
    /// <summary>
    /// Like AttributeReadEvent, nothing here enforces Start &lt;= End. Data is stored by reference
    /// next to its raw Format byte.
    /// </summary>
    internal sealed class GroupFoundEvent : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Start;
        internal readonly ushort End;
        internal readonly byte Format;
        internal readonly byte[] Data;
        internal GroupFoundEvent(byte connection, ushort start, ushort end, byte format, byte[] data)
        {
            Connection = connection;
            Start = start;
            End = end;
            Format = format;
            Data = data;
        }
    }
    /// <summary>
    /// Uuid is stored by reference and is not checked for length or null.
    /// </summary>
    internal sealed class AttributeNotificationEvent : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Handle;
        internal readonly byte[] Uuid;
        internal AttributeNotificationEvent(byte connection, ushort handle, byte[] uuid)
        {
            Connection = connection;
            Handle = handle;
            Uuid = uuid;
        }
    }
    /// <summary>
    /// Value is stored by reference; Type is a raw byte kept alongside it.
    /// </summary>
    internal sealed class AttributeIndicationEvent : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Handle;
        internal readonly byte Type;
        internal readonly byte[] Value;
        internal AttributeIndicationEvent(byte connection, ushort handle, byte type, byte[] value)
        {
            Connection = connection;
            Handle = handle;
            Type = type;
            Value = value;
        }
    }
    /// <summary>
    /// Carries a connection byte plus a data array that is stored by reference.
    /// </summary>
    internal sealed class AttributeWriteEvent : EventArgs
    {
        internal readonly byte Connection;
        internal readonly byte[] Data;
        internal AttributeWriteEvent(byte connection, byte[] data)
        {
            Connection = connection;
            Data = data;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection
{
    /// <summary>
    /// Interval, Timeout and Latency are all ushort and are passed in that order. Positional calls
    /// that swap any two of them compile silently, so keep to this order when building the event.
    /// </summary>
    internal sealed class ConnectionEstablishedEvent : EventArgs
    {
        internal readonly byte Handle;
        internal readonly byte Flags;
        internal readonly byte[] Address;
        internal readonly byte AddressType;
        internal readonly ushort Interval;
        internal readonly ushort Timeout;
        internal readonly ushort Latency;
        internal readonly byte Bonding;
        internal ConnectionEstablishedEvent(byte handle, byte flags, byte[] address, byte addressType, ushort interval, ushort timeout, ushort latency, byte bonding)
        {
            Handle = handle;
            Flags = flags;
            Address = address;
            AddressType = addressType;
            Interval = interval;
            Timeout = timeout;
            Latency = latency;
            Bonding = bonding;
        }
    }
    /// <summary>
    /// Interval and Latency share a type and are adjacent parameters, so their order must be kept
    /// by hand.
    /// </summary>
    internal sealed class ConnectionParametersEvent : EventArgs
    {
        internal readonly byte Connection;
        internal readonly byte Status;
        internal readonly ushort Interval;
        internal readonly ushort Latency;
        internal ConnectionParametersEvent(byte connection, byte status, ushort interval, ushort latency)
        {
            Connection = connection;
            Status = status;
            Interval = interval;
            Latency = latency;
        }
    }
    /// <summary>
    /// Has the same shape as ConnectionPayloadEvent; only the type and the field name differ.
    /// </summary>
    internal sealed class ConnectionDataEvent : EventArgs
    {
        internal readonly byte Connection;
        internal readonly byte[] Data;
        internal ConnectionDataEvent(byte connection, byte[] data)
        {
            Connection = connection;
            Data = data;
        }
    }
    /// <summary>
    /// Payload is stored by reference; this class is the same shape as ConnectionDataEvent.
    /// </summary>
    internal sealed class ConnectionPayloadEvent : EventArgs
    {
        internal readonly byte Connection;
        internal readonly byte[] Payload;
        internal ConnectionPayloadEvent(byte connection, byte[] payload)
        {
            Connection = connection;
            Payload = payload;
        }
    }
    /// <summary>
    /// Reason here is 16 bits wide, while SystemStatusEvent keeps its Reason as one byte.
    /// </summary>
    internal sealed class ConnectionUpdateEvent : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Reason;
        internal ConnectionUpdateEvent(byte connection, ushort reason)
        {
            Connection = connection;
            Reason = reason;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Attributes
{
    /// <summary>
    /// Reason and Connection are both bytes, and Handle and Offset are both ushort, so swapping
    /// within either pair compiles. Offset spans 0 to 65535 here, whereas AttributeReadResponse
    /// keeps its Offset as a byte.
    /// </summary>
    internal sealed class AttributeChangedEvent : EventArgs
    {
        internal readonly byte Reason;
        internal readonly byte Connection;
        internal readonly ushort Handle;
        internal readonly ushort Offset;
        internal readonly byte[] Value;
        internal AttributeChangedEvent(byte reason, byte connection, ushort handle, ushort offset, byte[] value)
        {
            Reason = reason;
            Connection = connection;
            Handle = handle;
            Offset = offset;
            Value = value;
        }
    }
    /// <summary>
    /// Handle and Offset are adjacent ushort parameters; Opcode is a raw byte stored last.
    /// </summary>
    internal sealed class AttributeUserRequestEvent : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Handle;
        internal readonly ushort Offset;
        internal readonly byte Opcode;
        internal AttributeUserRequestEvent(byte connection, ushort handle, ushort offset, byte opcode)
        {
            Connection = connection;
            Handle = handle;
            Offset = offset;
            Opcode = opcode;
        }
    }
    /// <summary>
    /// Unlike most attribute types here, this one has no connection field and takes the handle
    /// first.
    /// </summary>
    internal sealed class AttributeStatusEvent : EventArgs
    {
        internal readonly ushort Handle;
        internal readonly byte Status;
        internal AttributeStatusEvent(ushort handle, byte status)
        {
            Handle = handle;
            Status = status;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Flash
{
    /// <summary>
    /// Address is 16 bits wide, so it spans 0 to 65535; Data is stored by reference.
    /// FlashReadResponse and FlashDataResponse have the same shape.
    /// </summary>
    internal sealed class FlashDataEvent : EventArgs
    {
        internal readonly ushort Address;
        internal readonly byte[] Data;
        internal FlashDataEvent(ushort address, byte[] data)
        {
            Address = address;
            Data = data;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.System
{
    /// <summary>
    /// Holds the version values reported at boot. All of them are stored exactly as passed in.
    /// </summary>
    internal sealed class BootEvent : EventArgs
    {
        internal readonly ushort Major;
        internal readonly ushort Minor;
        internal readonly ushort Patch;
        internal readonly ushort Build;
        internal readonly ushort LinkLayerVersion;
        internal readonly byte ProtocolVersion;
        internal readonly byte Hardware;
        /// <summary>
        /// Takes five ushort parameters in a row, so the order major, minor, patch, build,
        /// linkLayerVersion must be kept by hand; the two trailing bytes follow the same rule.
        /// </summary>
        internal BootEvent(ushort major, ushort minor, ushort patch, ushort build, ushort linkLayerVersion, byte protocolVersion, byte hardware)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            Build = build;
            LinkLayerVersion = linkLayerVersion;
            ProtocolVersion = protocolVersion;
            Hardware = hardware;
        }
    }
    /// <summary>
    /// Data is stored by reference and its length is not limited here.
    /// </summary>
    internal sealed class DebugOutputEvent : EventArgs
    {
        internal readonly byte[] Data;
        internal DebugOutputEvent(byte[] data)
        {
            Data = data;
        }
    }
    /// <summary>
    /// Reason and Detail are raw bytes kept in constructor order.
    /// </summary>
    internal sealed class SystemStatusEvent : EventArgs
    {
        internal readonly byte Reason;
        internal readonly byte Detail;
        internal SystemStatusEvent(byte reason, byte detail)
        {
            Reason = reason;
            Detail = detail;
        }
    }
    /// <summary>
    /// Code and Argument are both bytes, so a swapped pair of arguments would compile.
    /// </summary>
    internal sealed class ErrorEvent : EventArgs
    {
        internal readonly byte Code;
        internal readonly byte Argument;
        internal ErrorEvent(byte code, byte argument)
        {
            Code = code;
            Argument = argument;
        }
    }
    /// <summary>
    /// Address and Reason are both ushort and are kept in constructor order.
    /// </summary>
    internal sealed class TimeoutEvent : EventArgs
    {
        internal readonly ushort Address;
        internal readonly ushort Reason;
        internal TimeoutEvent(ushort address, ushort reason)
        {
            Address = address;
            Reason = reason;
        }
    }
    /// <summary>
    /// Has no fields; receiving an instance of this type is the whole message, and every instance
    /// carries the same content.
    /// </summary>
    internal sealed class HeartbeatEvent : EventArgs
    {
        internal HeartbeatEvent()
        {
        }
    }
    /// <summary>
    /// Carries only a 16-bit reason value.
    /// </summary>
    internal sealed class ClockSyncEvent : EventArgs
    {
        internal readonly ushort Reason;
        internal ClockSyncEvent(ushort reason)
        {
            Reason = reason;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Test
{
    /// <summary>
    /// Count is a single byte, so it holds at most 255.
    /// </summary>
    internal sealed class TestResultResponse : EventArgs
    {
        internal readonly byte Status;
        internal readonly byte Flags;
        internal readonly byte Count;
        internal TestResultResponse(byte status, byte flags, byte count)
        {
            Status = status;
            Flags = flags;
            Count = count;
        }
    }
    internal sealed class TestStatusResponse : EventArgs
    {
        internal readonly byte Status;
        internal TestStatusResponse(byte status)
        {
            Status = status;
        }
    }
    /// <summary>
    /// Carries no data. TestStartResponse, TestStopResponse and TestResetResponse are told apart
    /// only by their type.
    /// </summary>
    internal sealed class TestStartResponse : EventArgs
    {
        internal TestStartResponse()
        {
        }
    }
    internal sealed class TestStopResponse : EventArgs
    {
        internal TestStopResponse()
        {
        }
    }
    internal sealed class TestResetResponse : EventArgs
    {
        internal TestResetResponse()
        {
        }
    }
    /// <summary>
    /// Data is stored by reference and may be null.
    /// </summary>
    internal sealed class TestDataResponse : EventArgs
    {
        internal readonly byte[] Data;
        internal TestDataResponse(byte[] data)
        {
            Data = data;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Hardware
{
    /// <summary>
    /// Port, Pin and Value are bytes kept in constructor order. PinLevelResponse has the same shape
    /// but names its last field Level.
    /// </summary>
    internal sealed class PortPinResponse : EventArgs
    {
        internal readonly byte Port;
        internal readonly byte Pin;
        internal readonly byte Value;
        internal PortPinResponse(byte port, byte pin, byte value)
        {
            Port = port;
            Pin = pin;
            Value = value;
        }
    }
    /// <summary>
    /// Time is 32 bits wide, while Source and Status are single bytes.
    /// </summary>
    internal sealed class TimerCountResponse : EventArgs
    {
        internal readonly uint Time;
        internal readonly byte Source;
        internal readonly byte Status;
        internal TimerCountResponse(uint time, byte source, byte status)
        {
            Time = time;
            Source = source;
            Status = status;
        }
    }
    internal sealed class PinLevelResponse : EventArgs
    {
        internal readonly byte Port;
        internal readonly byte Pin;
        internal readonly byte Level;
        internal PinLevelResponse(byte port, byte pin, byte level)
        {
            Port = port;
            Pin = pin;
            Level = level;
        }
    }
    /// <summary>
    /// Holds a port and one level byte with no pin field, unlike PinLevelResponse.
    /// </summary>
    internal sealed class PinStateResponse : EventArgs
    {
        internal readonly byte Port;
        internal readonly byte Level;
        internal PinStateResponse(byte port, byte level)
        {
            Port = port;
            Level = level;
        }
    }
    internal sealed class PwmResponse : EventArgs
    {
        internal readonly byte Channel;
        internal readonly byte Duty;
        internal PwmResponse(byte channel, byte duty)
        {
            Channel = channel;
            Duty = duty;
        }
    }
    /// <summary>
    /// Value is an unsigned byte from 0 to 255, unlike the signed 16-bit value in
    /// AnalogReadingEvent.
    /// </summary>
    internal sealed class AdcResponse : EventArgs
    {
        internal readonly byte Channel;
        internal readonly byte Range;
        internal readonly byte Value;
        internal AdcResponse(byte channel, byte range, byte value)
        {
            Channel = channel;
            Range = range;
            Value = value;
        }
    }
    /// <summary>
    /// Length records a count in one byte, with a maximum of 255; no transferred bytes are carried
    /// by this object.
    /// </summary>
    internal sealed class SpiTransferResponse : EventArgs
    {
        internal readonly byte Channel;
        internal readonly byte Length;
        internal readonly byte Status;
        internal SpiTransferResponse(byte channel, byte length, byte status)
        {
            Channel = channel;
            Length = length;
            Status = status;
        }
    }
    internal sealed class I2cResponse : EventArgs
    {
        internal readonly byte Address;
        internal readonly byte Status;
        internal I2cResponse(byte address, byte status)
        {
            Address = address;
            Status = status;
        }
    }
    /// <summary>
    /// Six byte parameters in a row: bank, address, value, mask, offset, length. Any swap compiles,
    /// so keep to this order.
    /// </summary>
    internal sealed class RegisterBlockResponse : EventArgs
    {
        internal readonly byte Bank;
        internal readonly byte Address;
        internal readonly byte Value;
        internal readonly byte Mask;
        internal readonly byte Offset;
        internal readonly byte Length;
        internal RegisterBlockResponse(byte bank, byte address, byte value, byte mask, byte offset, byte length)
        {
            Bank = bank;
            Address = address;
            Value = value;
            Mask = mask;
            Offset = offset;
            Length = length;
        }
    }
    /// <summary>
    /// Pairs a status byte with a data array that is stored by reference.
    /// </summary>
    internal sealed class StorageResponse : EventArgs
    {
        internal readonly byte Status;
        internal readonly byte[] Data;
        internal StorageResponse(byte status, byte[] data)
        {
            Status = status;
            Data = data;
        }
    }
    internal sealed class CounterResponse : EventArgs
    {
        internal readonly byte Channel;
        internal readonly byte Mode;
        internal readonly byte Value;
        internal CounterResponse(byte channel, byte mode, byte value)
        {
            Channel = channel;
            Mode = mode;
            Value = value;
        }
    }
    /// <summary>
    /// Data is stored by reference next to two raw bytes.
    /// </summary>
    internal sealed class SensorResponse : EventArgs
    {
        internal readonly byte Sensor;
        internal readonly byte Status;
        internal readonly byte[] Data;
        internal SensorResponse(byte sensor, byte status, byte[] data)
        {
            Sensor = sensor;
            Status = status;
            Data = data;
        }
    }
    internal sealed class WatchdogResponse : EventArgs
    {
        internal readonly byte Status;
        internal WatchdogResponse(byte status)
        {
            Status = status;
        }
    }
    /// <summary>
    /// Threshold is the only 16-bit field here; the other three values are bytes.
    /// </summary>
    internal sealed class SleepConfigResponse : EventArgs
    {
        internal readonly byte Mode;
        internal readonly byte Source;
        internal readonly byte Level;
        internal readonly ushort Threshold;
        internal SleepConfigResponse(byte mode, byte source, byte level, ushort threshold)
        {
            Mode = mode;
            Source = source;
            Level = level;
            Threshold = threshold;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.GAP
{
    /// <summary>
    /// Has the same shape and parameter order as ConnectableResponse.
    /// </summary>
    internal sealed class DiscoverableResponse : EventArgs
    {
        internal readonly byte Mode;
        internal readonly byte Status;
        internal DiscoverableResponse(byte mode, byte status)
        {
            Mode = mode;
            Status = status;
        }
    }
    internal sealed class ConnectableResponse : EventArgs
    {
        internal readonly byte Mode;
        internal readonly byte Status;
        internal ConnectableResponse(byte mode, byte status)
        {
            Mode = mode;
            Status = status;
        }
    }
    internal sealed class ScanResponse : EventArgs
    {
        internal readonly byte Status;
        internal ScanResponse(byte status)
        {
            Status = status;
        }
    }
    /// <summary>
    /// Result is 16 bits wide and comes before the connection handle, the reverse of the
    /// connection-first order used by most ATTClient responses.
    /// </summary>
    internal sealed class ScanDataResponse : EventArgs
    {
        internal readonly ushort Result;
        internal readonly byte ConnectionHandle;
        internal ScanDataResponse(ushort result, byte connectionHandle)
        {
            Result = result;
            ConnectionHandle = connectionHandle;
        }
    }
    /// <summary>
    /// Carries no data; the type alone reports the reply.
    /// </summary>
    internal sealed class ConnectStartResponse : EventArgs
    {
        internal ConnectStartResponse()
        {
        }
    }
    /// <summary>
    /// Four ushort values in a row. Nothing enforces Minimum &lt;= Maximum, and a swapped argument
    /// compiles.
    /// </summary>
    internal sealed class AdvertisingResponse : EventArgs
    {
        internal readonly ushort Minimum;
        internal readonly ushort Maximum;
        internal readonly ushort Channels;
        internal readonly ushort Timeout;
        internal AdvertisingResponse(ushort minimum, ushort maximum, ushort channels, ushort timeout)
        {
            Minimum = minimum;
            Maximum = maximum;
            Channels = channels;
            Timeout = timeout;
        }
    }
    internal sealed class PrivacyResponse : EventArgs
    {
        internal readonly byte Mode;
        internal readonly byte Flags;
        internal readonly byte Length;
        internal PrivacyResponse(byte mode, byte flags, byte length)
        {
            Mode = mode;
            Flags = flags;
            Length = length;
        }
    }
    internal sealed class ConnectionIntervalResponse : EventArgs
    {
        internal readonly ushort Interval;
        internal ConnectionIntervalResponse(ushort interval)
        {
            Interval = interval;
        }
    }
    internal sealed class TimeoutResponse : EventArgs
    {
        internal readonly ushort Timeout;
        internal TimeoutResponse(ushort timeout)
        {
            Timeout = timeout;
        }
    }
    /// <summary>
    /// As with AdvertisingResponse, Minimum and Maximum are not compared with each other.
    /// </summary>
    internal sealed class BondConfigResponse : EventArgs
    {
        internal readonly ushort Minimum;
        internal readonly ushort Maximum;
        internal readonly byte Flags;
        internal BondConfigResponse(ushort minimum, ushort maximum, byte flags)
        {
            Minimum = minimum;
            Maximum = maximum;
            Flags = flags;
        }
    }
    internal sealed class AdvertisementDataResponse : EventArgs
    {
        internal readonly byte Type;
        internal readonly byte[] Data;
        internal AdvertisementDataResponse(byte type, byte[] data)
        {
            Type = type;
            Data = data;
        }
    }
    /// <summary>
    /// Length is stored separately from Name and is never compared with Name.Length. Because Length
    /// is a byte, it holds at most 255.
    /// </summary>
    internal sealed class DeviceNameResponse : EventArgs
    {
        internal readonly byte[] Name;
        internal readonly byte Length;
        internal DeviceNameResponse(byte[] name, byte length)
        {
            Name = name;
            Length = length;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.SM
{
    internal sealed class PasskeyResponse : EventArgs
    {
        internal readonly byte Handle;
        internal readonly ushort Result;
        internal PasskeyResponse(byte handle, ushort result)
        {
            Handle = handle;
            Result = result;
        }
    }
    /// <summary>
    /// Carries no data. PairingStartResponse, BondClearResponse and SecurityResetResponse are told
    /// apart only by their type.
    /// </summary>
    internal sealed class PairingStartResponse : EventArgs
    {
        internal PairingStartResponse()
        {
        }
    }
    internal sealed class BondedDevicesResponse : EventArgs
    {
        internal readonly ushort Result;
        internal BondedDevicesResponse(ushort result)
        {
            Result = result;
        }
    }
    internal sealed class BondClearResponse : EventArgs
    {
        internal BondClearResponse()
        {
        }
    }
    /// <summary>
    /// Key is an unsigned 32-bit value stored next to a status byte.
    /// </summary>
    internal sealed class EncryptionKeyResponse : EventArgs
    {
        internal readonly byte Status;
        internal readonly uint Key;
        internal EncryptionKeyResponse(byte status, uint key)
        {
            Status = status;
            Key = key;
        }
    }
    internal sealed class SecurityResetResponse : EventArgs
    {
        internal SecurityResetResponse()
        {
        }
    }
    /// <summary>
    /// Data is stored by reference, so later changes by its creator show through this object.
    /// </summary>
    internal sealed class LocalKeysResponse : EventArgs
    {
        internal readonly byte[] Data;
        internal LocalKeysResponse(byte[] data)
        {
            Data = data;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.ATTClient
{
    internal sealed class ReadResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Handle;
        internal ReadResponse(byte connection, ushort handle)
        {
            Connection = connection;
            Handle = handle;
        }
    }
    /// <summary>
    /// Like most ATTClient responses here, this one pairs a connection byte with a 16-bit result
    /// and differs from its neighbours only by type.
    /// </summary>
    internal sealed class WriteResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal WriteResponse(byte connection, ushort result)
        {
            Connection = connection;
            Result = result;
        }
    }
    internal sealed class FindInfoResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal FindInfoResponse(byte connection, ushort result)
        {
            Connection = connection;
            Result = result;
        }
    }
    internal sealed class ReadByTypeResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal ReadByTypeResponse(byte connection, ushort result)
        {
            Connection = connection;
            Result = result;
        }
    }
    internal sealed class ReadLongResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal ReadLongResponse(byte connection, ushort result)
        {
            Connection = connection;
            Result = result;
        }
    }
    internal sealed class PrepareWriteResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal PrepareWriteResponse(byte connection, ushort result)
        {
            Connection = connection;
            Result = result;
        }
    }
    internal sealed class ExecuteWriteResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal ExecuteWriteResponse(byte connection, ushort result)
        {
            Connection = connection;
            Result = result;
        }
    }
    /// <summary>
    /// Carries only the connection byte.
    /// </summary>
    internal sealed class ProcedureResponse : EventArgs
    {
        internal readonly byte Connection;
        internal ProcedureResponse(byte connection)
        {
            Connection = connection;
        }
    }
    internal sealed class ReadMultipleResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal ReadMultipleResponse(byte connection, ushort result)
        {
            Connection = connection;
            Result = result;
        }
    }
    internal sealed class IndicateResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal IndicateResponse(byte connection, ushort result)
        {
            Connection = connection;
            Result = result;
        }
    }
    internal sealed class NotifyResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal NotifyResponse(byte connection, ushort result)
        {
            Connection = connection;
            Result = result;
        }
    }
    /// <summary>
    /// Data is stored by reference next to the connection byte.
    /// </summary>
    internal sealed class ValueResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly byte[] Data;
        internal ValueResponse(byte connection, byte[] data)
        {
            Connection = connection;
            Data = data;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Connection
{
    /// <summary>
    /// Pairs a connection byte with a 16-bit result, in the same order as the ATTClient responses.
    /// </summary>
    internal sealed class ConnectionInfoResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal ConnectionInfoResponse(byte connection, ushort result)
        {
            Connection = connection;
            Result = result;
        }
    }
    /// <summary>
    /// Rssi is a signed byte from -128 to 127, the same type as AdvertisementEvent.Rssi.
    /// </summary>
    internal sealed class RssiResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly sbyte Rssi;
        internal RssiResponse(byte connection, sbyte rssi)
        {
            Connection = connection;
            Rssi = rssi;
        }
    }
    internal sealed class ChannelMapResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly ushort Result;
        internal ChannelMapResponse(byte connection, ushort result)
        {
            Connection = connection;
            Result = result;
        }
    }
    internal sealed class DisconnectResponse : EventArgs
    {
        internal readonly byte Connection;
        internal DisconnectResponse(byte connection)
        {
            Connection = connection;
        }
    }
    internal sealed class EncryptResponse : EventArgs
    {
        internal readonly byte Connection;
        internal EncryptResponse(byte connection)
        {
            Connection = connection;
        }
    }
    /// <summary>
    /// Unlike ChannelMapResponse, this one carries a data array, stored by reference, instead of a
    /// 16-bit result.
    /// </summary>
    internal sealed class ReadChannelMapResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly byte[] Data;
        internal ReadChannelMapResponse(byte connection, byte[] data)
        {
            Connection = connection;
            Data = data;
        }
    }
    internal sealed class UpdateResponse : EventArgs
    {
        internal readonly byte Connection;
        internal UpdateResponse(byte connection)
        {
            Connection = connection;
        }
    }
    internal sealed class ReadParamResponse : EventArgs
    {
        internal readonly byte Connection;
        internal ReadParamResponse(byte connection)
        {
            Connection = connection;
        }
    }
    /// <summary>
    /// Data is stored by reference; the connection byte comes first.
    /// </summary>
    internal sealed class ParamsResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly byte[] Data;
        internal ParamsResponse(byte connection, byte[] data)
        {
            Connection = connection;
            Data = data;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Attributes
{
    /// <summary>
    /// Offset here is a byte, limited to 0 to 255, while the Offset fields in the attribute events
    /// are 16 bits wide.
    /// </summary>
    internal sealed class AttributeReadResponse : EventArgs
    {
        internal readonly ushort Handle;
        internal readonly byte Offset;
        internal readonly byte[] Data;
        internal AttributeReadResponse(ushort handle, byte offset, byte[] data)
        {
            Handle = handle;
            Offset = offset;
            Data = data;
        }
    }
    /// <summary>
    /// Handle and Result are adjacent ushort parameters, so keep them in order.
    /// </summary>
    internal sealed class AttributeWriteResponse : EventArgs
    {
        internal readonly ushort Handle;
        internal readonly ushort Result;
        internal AttributeWriteResponse(ushort handle, ushort result)
        {
            Handle = handle;
            Result = result;
        }
    }
    internal sealed class AttributeSetResponse : EventArgs
    {
        internal readonly ushort Handle;
        internal AttributeSetResponse(ushort handle)
        {
            Handle = handle;
        }
    }
    /// <summary>
    /// Flags is a raw byte; Data is stored by reference.
    /// </summary>
    internal sealed class AttributeValueResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly byte Flags;
        internal readonly byte[] Data;
        internal AttributeValueResponse(byte connection, byte flags, byte[] data)
        {
            Connection = connection;
            Flags = flags;
            Data = data;
        }
    }
    /// <summary>
    /// Connection and Status are both bytes kept in constructor order.
    /// </summary>
    internal sealed class AttributeUpdateResponse : EventArgs
    {
        internal readonly byte Connection;
        internal readonly byte Status;
        internal AttributeUpdateResponse(byte connection, byte status)
        {
            Connection = connection;
            Status = status;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Flash
{
    /// <summary>
    /// Carries no data. FlashEraseResponse, FlashStartResponse and FlashStopResponse are told apart
    /// only by their type.
    /// </summary>
    internal sealed class FlashEraseResponse : EventArgs
    {
        internal FlashEraseResponse()
        {
        }
    }
    internal sealed class FlashStartResponse : EventArgs
    {
        internal FlashStartResponse()
        {
        }
    }
    internal sealed class FlashStopResponse : EventArgs
    {
        internal FlashStopResponse()
        {
        }
    }
    internal sealed class FlashReadResponse : EventArgs
    {
        internal readonly ushort Address;
        internal readonly byte[] Data;
        internal FlashReadResponse(ushort address, byte[] data)
        {
            Address = address;
            Data = data;
        }
    }
    /// <summary>
    /// Size is a ushort, so it holds at most 65535.
    /// </summary>
    internal sealed class FlashSizeResponse : EventArgs
    {
        internal readonly ushort Size;
        internal FlashSizeResponse(ushort size)
        {
            Size = size;
        }
    }
    /// <summary>
    /// Status is 16 bits wide here, while most other responses keep Status as a byte.
    /// </summary>
    internal sealed class FlashStatusResponse : EventArgs
    {
        internal readonly ushort Status;
        internal FlashStatusResponse(ushort status)
        {
            Status = status;
        }
    }
    internal sealed class FlashInfoResponse : EventArgs
    {
        internal readonly byte Flags;
        internal FlashInfoResponse(byte flags)
        {
            Flags = flags;
        }
    }
    internal sealed class FlashDataResponse : EventArgs
    {
        internal readonly ushort Address;
        internal readonly byte[] Data;
        internal FlashDataResponse(ushort address, byte[] data)
        {
            Address = address;
            Data = data;
        }
    }
}
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.System
{
    /// <summary>
    /// Carries one version byte.
    /// </summary>
    internal sealed class SystemInfoResponse : EventArgs
    {
        internal readonly byte Version;
        internal SystemInfoResponse(byte version)
        {
            Version = version;
        }
    }
    internal sealed class SystemResetResponse : EventArgs
    {
        internal SystemResetResponse()
        {
        }
    }
    internal sealed class BluetoothAddressResponse : EventArgs
    {
        /// <summary>
        /// This field is not readonly, unlike the others here, so its array reference can be
        /// replaced after construction.
        /// </summary>
        internal byte[] Address;
        internal BluetoothAddressResponse(byte[] address)
        {
            Address = address;
        }
    }
    /// <summary>
    /// Value is 16 bits wide and Status is a byte, stored in constructor order.
    /// </summary>
    internal sealed class ClockResponse : EventArgs
    {
        internal readonly ushort Value;
        internal readonly byte Status;
        internal ClockResponse(ushort value, byte status)
        {
            Value = value;
            Status = status;
        }
    }
    internal sealed class UptimeResponse : EventArgs
    {
        /// <summary>
        /// A ushort holds at most 65535 seconds, so any larger uptime cannot be represented here.
        /// </summary>
        internal readonly ushort Seconds;
        internal UptimeResponse(ushort seconds)
        {
            Seconds = seconds;
        }
    }
    /// <summary>
    /// Carries no data. ShutdownResponse and SleepResponse are told apart only by their type.
    /// </summary>
    internal sealed class ShutdownResponse : EventArgs
    {
        internal ShutdownResponse()
        {
        }
    }
    internal sealed class SleepResponse : EventArgs
    {
        internal SleepResponse()
        {
        }
    }
    internal sealed class TimestampResponse : EventArgs
    {
        /// <summary>
        /// Timestamp is an unsigned 32-bit value, from 0 to 4294967295, stored with a raw source
        /// byte.
        /// </summary>
        internal readonly uint Timestamp;
        internal readonly byte Source;
        internal TimestampResponse(uint timestamp, byte source)
        {
            Timestamp = timestamp;
            Source = source;
        }
    }
}
