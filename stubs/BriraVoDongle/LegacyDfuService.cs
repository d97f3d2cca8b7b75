// Stand-in: the legacy DFU service of a bootloader on the simulated remote peripheral behind the BriraVo
// dongle stand-in. Not part of the project. Service 00001530-1212-efde-1523-785feabcd123 with its
// control point (...1531, write and notify), packet (...1532, write without response) and revision
// (...1534, read) characteristics. It plays the bootloader's side of the exchange: start with the image
// types and their sizes, init parameters (short form: the CRC alone; long form: the init packet between
// 0x02 0x00 and 0x02 0x01), packet receipt notifications every N packets carrying the bytes received,
// the firmware received response once all announced bytes are in, validation of the CRC-16 the init
// parameters carry against the received bytes, then activation (the images are kept) and a reset that
// ends the link. Responses are notifications 0x10 <request> <status> (1 success, 2 invalid state,
// 3 not supported, 4 data size exceeds limit, 5 CRC error, 6 operation failed).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs.BriraVo
{
    public sealed class LegacyDfuService
    {
        public const string ServiceUuid = "00001530-1212-EFDE-1523-785FEABCD123";
        public const string ControlPointUuid = "00001531-1212-EFDE-1523-785FEABCD123";
        public const string PacketUuid = "00001532-1212-EFDE-1523-785FEABCD123";
        public const string RevisionUuid = "00001534-1212-EFDE-1523-785FEABCD123";

        private const byte Response = 0x10;
        private const byte PacketReceipt = 0x11;
        private const byte Success = 0x01;
        private const byte InvalidState = 0x02;
        private const byte NotSupported = 0x03;
        private const byte DataSizeExceedsLimit = 0x04;
        private const byte CrcError = 0x05;
        private const byte OperationFailed = 0x06;

        private enum Phase { Idle, AwaitSizes, Started, InitLong, InitShort, Initialized, Receiving, Received, Validated }

        private readonly SimulatedPeripheral peripheral;
        private readonly List<byte> init = new List<byte>();
        private readonly List<byte> image = new List<byte>();
        private Phase phase;
        private uint[] sizes = new uint[3];
        private ushort expectedCrc;
        private int receiptInterval;
        private int packets;

        internal LegacyDfuService(SimulatedPeripheral peripheral)
        {
            this.peripheral = peripheral;
            peripheral.Gatt.AddService(ServiceUuid);
            PacketHandle = peripheral.Gatt.AddCharacteristic(PacketUuid, GattProperties.WriteWithoutResponse, new byte[0]);
            ControlPointHandle = peripheral.Gatt.AddCharacteristic(ControlPointUuid, GattProperties.Write | GattProperties.Notify, new byte[0]);
            peripheral.Gatt.AddCharacteristic(RevisionUuid, GattProperties.Read, new[] { (byte)Revision, (byte)(Revision >> 8) });
            peripheral.Serve(ControlPointHandle, OnControlPoint);
            peripheral.Serve(PacketHandle, OnPacket);
        }

        /// <summary>The DFU revision the bootloader reports (8: the init packet in its long form).</summary>
        public ushort Revision => 8;

        /// <summary>Largest sum of image sizes the bootloader accepts.</summary>
        public int Capacity { get; set; } = 256 * 1024;

        /// <summary>
        /// How long the bootloader takes to activate the image and reset (end the link) after it
        /// answered, in ms.
        /// </summary>
        public int ResetDelayMs { get; set; } = 100;

        public ushort ControlPointHandle { get; }

        public ushort PacketHandle { get; }

        /// <summary>The images activated last (softdevice, bootloader, application; null where none was sent).</summary>
        public byte[] Softdevice { get; private set; }

        public byte[] Bootloader { get; private set; }

        public byte[] Application { get; private set; }

        /// <summary>The status of the last validation (0 before any).</summary>
        public byte ValidationStatus { get; private set; }

        private void Notify(params byte[] value) => peripheral.UpdateValue(ControlPointHandle, value);

        private void OnControlPoint(byte[] value)
        {
            if (value.Length == 0)
                return;
            var request = value[0];
            switch (request)
            {
                case 0x01: // start DFU with the image types; the sizes follow on the packet characteristic
                    phase = Phase.AwaitSizes;
                    break;
                case 0x02: // init parameters
                    if (phase == Phase.InitLong && value.Length >= 2 && value[1] == 0x01)
                        EndInit();
                    else if (phase != Phase.Started)
                    {
                        Notify(Response, request, InvalidState);
                    }
                    else if (value.Length == 1)
                    {
                        phase = Phase.InitShort;
                    }
                    else if (value[1] == 0x00)
                    {
                        init.Clear();
                        phase = Phase.InitLong;
                    }
                    break;
                case 0x08: // packet receipt notification interval
                    receiptInterval = value.Length >= 3 ? value[1] | value[2] << 8 : 0;
                    break;
                case 0x03: // receive firmware
                    if (phase != Phase.Initialized)
                    {
                        Notify(Response, request, InvalidState);
                        break;
                    }
                    image.Clear();
                    packets = 0;
                    phase = Phase.Receiving;
                    break;
                case 0x04: // validate
                    if (phase != Phase.Received)
                    {
                        Notify(Response, request, InvalidState);
                        break;
                    }
                    ValidationStatus = Crc16(image.ToArray()) == expectedCrc ? Success : CrcError;
                    if (ValidationStatus == Success)
                        phase = Phase.Validated;
                    Notify(Response, request, ValidationStatus);
                    break;
                case 0x05: // activate and reset
                    if (phase != Phase.Validated)
                    {
                        Notify(Response, request, InvalidState);
                        break;
                    }
                    var all = image.ToArray();
                    Softdevice = Take(all, 0, sizes[0]);
                    Bootloader = Take(all, sizes[0], sizes[1]);
                    Application = Take(all, sizes[0] + sizes[1], sizes[2]);
                    phase = Phase.Idle;
                    Reset();
                    break;
                case 0x06: // reset without activation
                    phase = Phase.Idle;
                    Reset();
                    break;
                default:
                    Notify(Response, request, NotSupported);
                    break;
            }
        }

        private void OnPacket(byte[] value)
        {
            switch (phase)
            {
                case Phase.AwaitSizes:
                {
                    if (value.Length != 12)
                    {
                        phase = Phase.Idle;
                        Notify(Response, 0x01, OperationFailed);
                        break;
                    }
                    sizes = new[] { BitConverter.ToUInt32(value, 0), BitConverter.ToUInt32(value, 4), BitConverter.ToUInt32(value, 8) };
                    var total = sizes.Sum(s => (long)s);
                    if (total == 0 || total > Capacity)
                    {
                        phase = Phase.Idle;
                        Notify(Response, 0x01, DataSizeExceedsLimit);
                        break;
                    }
                    phase = Phase.Started;
                    Notify(Response, 0x01, Success);
                    break;
                }
                case Phase.InitShort:
                    // The CRC-16 in the low two bytes of a 4-byte packet.
                    if (value.Length != 4)
                    {
                        phase = Phase.Started;
                        Notify(Response, 0x02, OperationFailed);
                        break;
                    }
                    expectedCrc = BitConverter.ToUInt16(value, 0);
                    phase = Phase.Initialized;
                    Notify(Response, 0x02, Success);
                    break;
                case Phase.InitLong:
                    init.AddRange(value);
                    break;
                case Phase.Receiving:
                {
                    image.AddRange(value);
                    packets++;
                    var total = sizes.Sum(s => (long)s);
                    if (image.Count > total)
                    {
                        phase = Phase.Idle;
                        Notify(Response, 0x03, DataSizeExceedsLimit);
                        break;
                    }
                    if (image.Count == total)
                    {
                        phase = Phase.Received;
                        Notify(Response, 0x03, Success);
                        break;
                    }
                    if (receiptInterval > 0 && packets % receiptInterval == 0)
                    {
                        var count = BitConverter.GetBytes((uint)image.Count);
                        Notify(PacketReceipt, count[0], count[1], count[2], count[3]);
                    }
                    break;
                }
            }
        }

        // The long-form init packet: device type, revision, application version, the count of
        // compatible softdevices and their ids, then the CRC-16 of the images.
        private void EndInit()
        {
            if (init.Count < 10 || init.Count != 12 + 2 * (init[8] | init[9] << 8))
            {
                phase = Phase.Started;
                Notify(Response, 0x02, OperationFailed);
                return;
            }
            expectedCrc = (ushort)(init[init.Count - 2] | init[init.Count - 1] << 8);
            phase = Phase.Initialized;
            Notify(Response, 0x02, Success);
        }

        private void Reset() => System.Threading.Tasks.Task.Delay(ResetDelayMs).ContinueWith(_ => peripheral.Disconnect());

        private static byte[] Take(byte[] all, uint offset, uint length) =>
            length == 0 ? null : all.Skip((int)offset).Take((int)length).ToArray();

        // CRC-16-CCITT as the bootloader computes it: start 0xFFFF, per byte a byte swap, the data
        // byte XORed in and three shift-and-XOR folds.
        private static ushort Crc16(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc = (ushort)((crc >> 8) | (crc << 8));
                crc ^= b;
                crc ^= (ushort)((crc & 0xFF) >> 4);
                crc ^= (ushort)(crc << 12);
                crc ^= (ushort)((crc & 0xFF) << 5);
            }
            return crc;
        }
    }
}
