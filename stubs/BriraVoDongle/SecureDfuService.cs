// Stand-in: the secure DFU service of a bootloader on the simulated remote peripheral behind the BriraVo
// dongle stand-in. Not part of the project. Service FE59 with its control point (8EC90001-..., write and
// notify) and data (8EC90002-..., write without response) characteristics. It plays the bootloader's
// side of the object transfer: select (maximum size, offset and CRC-32 of what it holds), create (a
// command or data object of a given size), receipt notifications every N packets (offset and CRC-32),
// CRC, execute and abort. Executing the command object reads the init packet (protocol buffers:
// Packet { command = 1 | signed_command = 2 { command = 1 } }, Command { init = 2 }, InitCommand
// { sd_size = 5, bl_size = 6, app_size = 7, hash = 8 { hash_type = 1, hash = 2 } }); executing the data
// object that completes the announced size checks the SHA-256 hash (stored least significant byte
// first), keeps the firmware and resets, which ends the link. Responses are notifications 0x60
// <request> <result> [payload]; results: 1 success, 2 not supported, 3 invalid parameter,
// 4 insufficient resources, 5 invalid object, 8 operation not permitted, 0x0B extended error (next byte:
// 4 invalid init command, 0x0A hash failed). The signature of a signed command is not checked: the
// stand-in holds no public key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Stubs.BriraVo
{
    public sealed class SecureDfuService
    {
        public const string ServiceUuid = "FE59";
        public const string ControlPointUuid = "8EC90001-F315-4F60-9FB8-838830DAEA50";
        public const string DataUuid = "8EC90002-F315-4F60-9FB8-838830DAEA50";

        private const byte Response = 0x60;
        private const byte Success = 0x01;
        private const byte NotSupported = 0x02;
        private const byte InvalidParameter = 0x03;
        private const byte InsufficientResources = 0x04;
        private const byte InvalidObject = 0x05;
        private const byte OperationNotPermitted = 0x08;
        private const byte ExtendedError = 0x0B;
        private const byte InvalidInitCommand = 0x04;
        private const byte HashFailed = 0x0A;

        private readonly SimulatedPeripheral peripheral;
        private readonly List<byte> command = new List<byte>();
        private readonly List<byte> data = new List<byte>();
        private byte selected;
        private int commandSize;
        private int dataObjectEnd;
        private int dataExecuted;
        private bool initValid;
        private long firmwareSize;
        private byte[] firmwareHash;
        private int receiptInterval;
        private int packets;

        internal SecureDfuService(SimulatedPeripheral peripheral)
        {
            this.peripheral = peripheral;
            peripheral.Gatt.AddService(ServiceUuid);
            ControlPointHandle = peripheral.Gatt.AddCharacteristic(ControlPointUuid, GattProperties.Write | GattProperties.Notify, new byte[0]);
            DataHandle = peripheral.Gatt.AddCharacteristic(DataUuid, GattProperties.WriteWithoutResponse, new byte[0]);
            peripheral.Serve(ControlPointHandle, OnControlPoint);
            peripheral.Serve(DataHandle, OnData);
        }

        public ushort ControlPointHandle { get; }

        public ushort DataHandle { get; }

        /// <summary>
        /// How long the bootloader takes to activate the image and reset (end the link) after it
        /// answered, in ms.
        /// </summary>
        public int ResetDelayMs { get; set; } = 100;

        public int MaxCommandObjectSize { get; set; } = 256;

        public int MaxDataObjectSize { get; set; } = 4096;

        /// <summary>
        /// Firmware offset whose byte arrives corrupted (its bits inverted) each time it is received,
        /// as over a faulty link; -1 for none.
        /// </summary>
        public int CorruptOffset { get; set; } = -1;

        /// <summary>The firmware activated last (null before any).</summary>
        public byte[] Firmware { get; private set; }

        private void Notify(byte request, byte result, params byte[] payload) =>
            peripheral.UpdateValue(ControlPointHandle, new[] { Response, request, result }.Concat(payload).ToArray());

        private List<byte> Current => selected == 1 ? command : data;

        private byte[] Status() =>
            BitConverter.GetBytes((uint)Current.Count).Concat(BitConverter.GetBytes(Crc32(Current))).ToArray();

        private void OnControlPoint(byte[] value)
        {
            if (value.Length == 0)
                return;
            var request = value[0];
            switch (request)
            {
                case 0x02: // packet receipt notification interval
                    if (value.Length != 3)
                    {
                        Notify(request, InvalidParameter);
                        break;
                    }
                    receiptInterval = value[1] | value[2] << 8;
                    Notify(request, Success);
                    break;
                case 0x06: // select
                {
                    if (value.Length != 2 || (value[1] != 1 && value[1] != 2))
                    {
                        Notify(request, InvalidObject);
                        break;
                    }
                    selected = value[1];
                    var max = selected == 1 ? MaxCommandObjectSize : MaxDataObjectSize;
                    Notify(request, Success, BitConverter.GetBytes((uint)max).Concat(Status()).ToArray());
                    break;
                }
                case 0x01: // create
                {
                    if (value.Length != 6 || (value[1] != 1 && value[1] != 2))
                    {
                        Notify(request, InvalidObject);
                        break;
                    }
                    var size = (int)BitConverter.ToUInt32(value, 2);
                    if (size == 0 || size > (value[1] == 1 ? MaxCommandObjectSize : MaxDataObjectSize))
                    {
                        Notify(request, InsufficientResources);
                        break;
                    }
                    if (value[1] == 2 && (!initValid || dataExecuted + size > firmwareSize))
                    {
                        Notify(request, OperationNotPermitted);
                        break;
                    }
                    selected = value[1];
                    packets = 0;
                    if (selected == 1)
                    {
                        command.Clear();
                        commandSize = size;
                        initValid = false;
                    }
                    else
                    {
                        // A new data object replaces what was received after the last executed one.
                        data.RemoveRange(dataExecuted, data.Count - dataExecuted);
                        dataObjectEnd = dataExecuted + size;
                    }
                    Notify(request, Success);
                    break;
                }
                case 0x03: // CRC
                    Notify(request, Success, Status());
                    break;
                case 0x04: // execute
                    if (selected == 1)
                        ExecuteCommand();
                    else if (selected == 2)
                        ExecuteData();
                    else
                        Notify(request, OperationNotPermitted);
                    break;
                case 0x0C: // abort
                    if (selected == 2)
                        data.RemoveRange(dataExecuted, data.Count - dataExecuted);
                    else
                        command.Clear();
                    Notify(request, Success);
                    break;
                default:
                    Notify(request, NotSupported);
                    break;
            }
        }

        private void OnData(byte[] value)
        {
            if (selected == 1)
            {
                command.AddRange(value.Take(commandSize - command.Count));
            }
            else if (selected == 2)
            {
                foreach (var b in value.Take(dataObjectEnd - data.Count))
                    data.Add(data.Count == CorruptOffset ? (byte)~b : b);
            }
            else
            {
                return;
            }
            packets++;
            if (receiptInterval > 0 && packets % receiptInterval == 0)
                Notify(0x03, Success, Status());
        }

        private void ExecuteCommand()
        {
            if (command.Count != commandSize)
            {
                Notify(0x04, OperationNotPermitted);
                return;
            }
            if (!TryReadInit(command.ToArray(), out firmwareSize, out firmwareHash) || firmwareSize == 0)
            {
                Notify(0x04, ExtendedError, InvalidInitCommand);
                return;
            }
            initValid = true;
            data.Clear();
            dataExecuted = 0;
            Notify(0x04, Success);
        }

        private void ExecuteData()
        {
            if (data.Count != dataObjectEnd)
            {
                Notify(0x04, OperationNotPermitted);
                return;
            }
            if (data.Count < firmwareSize)
            {
                dataExecuted = data.Count;
                Notify(0x04, Success);
                return;
            }
            // The last object stays unexecuted when the whole image fails its hash.
            var firmware = data.ToArray();
            if (firmwareHash != null && !SHA256.HashData(firmware).Reverse().SequenceEqual(firmwareHash))
            {
                Notify(0x04, ExtendedError, HashFailed);
                return;
            }
            dataExecuted = data.Count;
            Notify(0x04, Success);
            Firmware = firmware;
            initValid = false;
            selected = 0;
            // The bootloader activates the image and resets.
            Reset();
        }

        private void Reset() => System.Threading.Tasks.Task.Delay(ResetDelayMs).ContinueWith(_ => peripheral.Disconnect());

        #region Init packet (protocol buffers)

        private static bool TryReadInit(byte[] packet, out long size, out byte[] hash)
        {
            size = 0;
            hash = null;
            var commandBytes = Field(packet, 1) ?? Field(Field(packet, 2), 1);
            var init = Field(commandBytes, 2);
            if (init == null)
                return false;
            try
            {
                // sd_size, bl_size and app_size add up to the firmware size.
                size = Fields(init).Where(f => f.Number >= 5 && f.Number <= 7 && f.Bytes == null).Sum(f => f.Value);
            }
            catch (ArgumentException)
            {
                return false;
            }
            var hashMessage = Field(init, 8);
            if (hashMessage != null)
            {
                hash = Field(hashMessage, 2);
                if (hash == null || hash.Length != 32)
                    return false;
            }
            return true;
        }

        /// <summary>The bytes of the first length-delimited field with this number (null when absent or malformed).</summary>
        private static byte[] Field(byte[] message, int number)
        {
            if (message == null)
                return null;
            try
            {
                return Fields(message).Where(f => f.Number == number && f.Bytes != null).Select(f => f.Bytes).FirstOrDefault();
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static IEnumerable<(int Number, long Value, byte[] Bytes)> Fields(byte[] message)
        {
            var offset = 0;
            var fields = new List<(int, long, byte[])>();
            while (offset < message.Length)
            {
                var key = Varint(message, ref offset);
                var number = (int)(key >> 3);
                switch (key & 7)
                {
                    case 0:
                        fields.Add((number, Varint(message, ref offset), null));
                        break;
                    case 2:
                        var length = (int)Varint(message, ref offset);
                        if (length < 0 || offset + length > message.Length)
                            throw new ArgumentException("Truncated field");
                        fields.Add((number, 0, message.Skip(offset).Take(length).ToArray()));
                        offset += length;
                        break;
                    default:
                        throw new ArgumentException("Unsupported wire type");
                }
            }
            return fields;
        }

        private static long Varint(byte[] message, ref int offset)
        {
            long value = 0;
            for (var shift = 0; shift < 64; shift += 7)
            {
                if (offset >= message.Length)
                    throw new ArgumentException("Truncated varint");
                var b = message[offset++];
                value |= (long)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return value;
            }
            throw new ArgumentException("Varint too long");
        }

        #endregion

        // CRC-32 (reflected polynomial 0xEDB88320, start 0xFFFFFFFF, inverted at the end).
        private static uint Crc32(List<byte> bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }
}
