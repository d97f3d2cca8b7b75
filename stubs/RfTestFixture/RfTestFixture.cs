// Stand-in: the RF test fixture (the tester hardware with its connectivity firmware) behind a serial
// port. Not part of the project. It plays the device side of the HDLC/SAPI frames that
// Talralor.Bluetooth.Connectivity.Transport.Hdlc.TransportHdlc sends over the IConnection that
// Connection returns, and answers from its own state:
// - SAPI 1 (control): reset (0xF0) answers with the startup report that holds the application,
//   bootloader, softdevice, hardware and reset info; enter bootloader (0xF1) stops the application,
//   so nothing is answered any more.
// - SAPI 2 (tester): [command, payload...] is answered with [command, result, data...] for the RF
//   mode, the attenuator (range per mode, calibrated or not), the RF power meter, and DTM commands
//   relayed to a simulated device under test on the DTM cable.
// - SAPI 0 (softdevice): the fixture holds no softdevice, so each command packet [0, opcode, ...] is
//   answered [1, opcode, NRF_ERROR_NOT_SUPPORTED (uint32 LE)].
using System;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Protocol;
using Talralor.DotNETLibrary.Communication.Serial.Protocol.HDLC;
using Talralor.DotNETLibrary.Utility;

namespace Stubs.RfTest
{
    public sealed class RfTestFixture : IDisposable
    {
        private const byte SapiSoftdevice = 0;
        private const byte SapiControl = 1;
        private const byte SapiTester = 2;
        private const byte ControlField = 3;
        private const byte CommandReset = 0xF0;
        private const byte CommandEnterBootloader = 0xF1;
        private const byte StartupIndicationId = 1;
        private const uint ResetReasonSoftReset = 0x00000004;
        private const uint NrfErrorNotSupported = 6;

        private const byte ResultSuccess = 0x00;
        private const byte ResultInvalidParameter = 0x01;
        private const byte ResultInvalidState = 0x02;
        private const byte ResultUnknownCommand = 0x03;

        // Attenuation is in thousandths of a dB; the attenuated path has an insertion loss and
        // steps of 0.25 dB, the direct paths have no attenuator.
        private const int InsertionLoss = 2000;
        private const int MaxAttenuation = 62000;
        private const int AttenuationStep = 250;

        // Power is reported in half dBm; nothing weaker than the noise floor is measured.
        private const int NoiseFloorHalfDbm = -200;

        // DTM 2-wire events (Bluetooth Core, Vol 6, Part F).
        private const ushort DtmStatusSuccess = 0x0000;
        private const ushort DtmStatusError = 0x0001;
        private const ushort DtmPacketReport = 0x8000;
        private static readonly int[] DtmTxPowers = { -20, -16, -12, -8, -4, 0, 2, 3, 4, 5, 6, 7, 8 };

        private enum Command : byte
        {
            Default = 0x01,
            SetRfMode = 0x10,
            GetRfMode = 0x11,
            SetRfAttenuationUncalibrated = 0x20,
            GetRfAttenuation = 0x21,
            SetRfAttenuation = 0x22,
            GetRfAttenuationRange = 0x23,
            ReadRfPower = 0x40,
            Dtm = 0x50,
            CheckCalibration = 0x70,
        }

        private enum Mode : byte
        {
            BleDirect,
            BleAttenuated,
            DtmDirect,
            DtmAttenuated,
            PowerMeterDirect,
            PowerMeterAttenuated,
            VariableAttenuator,
        }

        private enum DutState
        {
            Idle,
            Receiving,
            Transmitting,
        }

        private readonly SerialLink _link;
        private readonly Protocol<SapiControlFrame> _protocol;
        private readonly byte _applicationMajor;
        private readonly byte _applicationMinor;
        private readonly bool _calibrated;

        private bool _inBootloader;
        private uint _resetReason;
        private Mode _mode;
        private int _attenuation;
        private DutState _dutState;
        private int _dutTxPower;

        /// <summary>
        /// The host side of the serial link to the fixture; open it before use, as a serial port.
        /// </summary>
        public IConnection Connection => _link.Host;

        /// <param name="applicationMajor">Major version of the fixture's application in the startup report.</param>
        /// <param name="applicationMinor">Minor version of the fixture's application in the startup report.</param>
        /// <param name="calibrated">Whether the attenuator has been calibrated.</param>
        public RfTestFixture(byte applicationMajor = 10, byte applicationMinor = 2, bool calibrated = true)
        {
            _applicationMajor = applicationMajor;
            _applicationMinor = applicationMinor;
            _calibrated = calibrated;
            ResetState();
            _link = new SerialLink("RfTestFixture");
            _link.Device.Open();
            _protocol = new Protocol<SapiControlFrame>(_link.Device, data => new SapiControlFrame(data));
            _protocol.FrameReceived += OnFrameReceived;
        }

        public void Dispose()
        {
            _protocol.FrameReceived -= OnFrameReceived;
            _protocol.Dispose();
            _link.Dispose();
        }

        private void ResetState()
        {
            _mode = Mode.BleDirect;
            _attenuation = 0;
            _dutState = DutState.Idle;
            _dutTxPower = 0;
        }

        private void OnFrameReceived(object sender, FrameReceivedEventArgs<SapiControlFrame> e)
        {
            byte[] request = e.Frame.Payload;
            if (_inBootloader || request.Length < 1)
                return;
            switch (e.Frame.Sapi)
            {
                case SapiControl:
                    if (request[0] == CommandReset)
                    {
                        ResetState();
                        _resetReason = ResetReasonSoftReset;
                        Send(SapiControl, StartupReport());
                    }
                    else if (request[0] == CommandEnterBootloader)
                    {
                        _inBootloader = true;
                    }
                    break;
                case SapiTester:
                    Send(SapiTester, TesterResponse(request));
                    break;
                case SapiSoftdevice:
                    if (request[0] == 0 && request.Length >= 2)
                    {
                        byte[] response = { 1, request[1], 0, 0, 0, 0 };
                        BufferAccess.WriteUInt32LittleEndian(NrfErrorNotSupported, response, 2);
                        Send(SapiSoftdevice, response);
                    }
                    break;
            }
        }

        private void Send(byte sapi, byte[] payload)
        {
            _protocol.TransmitFrame(new SapiControlFrame(sapi, ControlField, payload));
        }

        /// <summary>
        /// The long startup report: id, softdevice (name number, major, minor, bugfix, id), bootloader
        /// and application (major, minor, build, revision, flag), hardware (id, major, minor) and the
        /// reset block (reason, cause, current process, sender process, event).
        /// </summary>
        private byte[] StartupReport()
        {
            var report = new byte[36];
            report[0] = StartupIndicationId;
            report[1] = 140;
            report[2] = 7;
            report[3] = 2;
            report[4] = 0;
            BufferAccess.WriteUInt16LittleEndian(0x0100, report, 5);
            report[7] = 1;
            report[8] = 2;
            BufferAccess.WriteUInt16LittleEndian(37, report, 9);
            BufferAccess.WriteUInt16LittleEndian(0x00A1, report, 11);
            report[13] = 1;
            report[14] = _applicationMajor;
            report[15] = _applicationMinor;
            BufferAccess.WriteUInt16LittleEndian(1, report, 16);
            BufferAccess.WriteUInt16LittleEndian(0x0000, report, 18);
            report[20] = 1;
            report[21] = 8;
            report[22] = 1;
            report[23] = 2;
            BufferAccess.WriteUInt32LittleEndian(_resetReason, report, 24);
            return report;
        }

        private byte[] TesterResponse(byte[] request)
        {
            byte command = request[0];
            switch ((Command)command)
            {
                case Command.Default:
                    return Reply(command, ResultSuccess);
                case Command.SetRfMode:
                    if (request.Length < 2 || !Enum.IsDefined(typeof(Mode), request[1]))
                        return Reply(command, ResultInvalidParameter);
                    _mode = (Mode)request[1];
                    return Reply(command, ResultSuccess);
                case Command.GetRfMode:
                    return Reply(command, ResultSuccess, (byte)_mode);
                case Command.SetRfAttenuationUncalibrated:
                    if (request.Length < 3)
                        return Reply(command, ResultInvalidParameter);
                    _attenuation = BufferAccess.ReadUInt16LittleEndian(request, 1);
                    return Reply(command, ResultSuccess);
                case Command.SetRfAttenuation:
                    if (request.Length < 3)
                        return Reply(command, ResultInvalidParameter);
                    if (!_calibrated)
                        return Reply(command, ResultInvalidState);
                    _attenuation = BufferAccess.ReadUInt16LittleEndian(request, 1);
                    return Reply(command, ResultSuccess, Attenuations());
                case Command.GetRfAttenuation:
                    // Without a calibration the effective attenuation is unknown and left out.
                    byte[] attenuations = Attenuations();
                    return Reply(command, ResultSuccess, _calibrated ? attenuations : new[] { attenuations[0], attenuations[1] });
                case Command.GetRfAttenuationRange:
                    if (request.Length < 2 || !Enum.IsDefined(typeof(Mode), request[1]))
                        return Reply(command, ResultInvalidParameter);
                    int min, max;
                    AttenuationRange((Mode)request[1], out min, out max);
                    var range = new byte[4];
                    BufferAccess.WriteUInt16LittleEndian((ushort)min, range, 0);
                    BufferAccess.WriteUInt16LittleEndian((ushort)max, range, 2);
                    return Reply(command, ResultSuccess, range);
                case Command.ReadRfPower:
                    if (_mode != Mode.PowerMeterDirect && _mode != Mode.PowerMeterAttenuated)
                        return Reply(command, ResultInvalidState);
                    var power = new byte[2];
                    BufferAccess.WriteInt16LittleEndian((short)MeasuredPower(), power, 0);
                    return Reply(command, ResultSuccess, power);
                case Command.Dtm:
                    if (request.Length < 3)
                        return Reply(command, ResultInvalidParameter);
                    var dtmEvent = new byte[2];
                    BufferAccess.WriteUInt16LittleEndian(Dtm(BufferAccess.ReadUInt16LittleEndian(request, 1)), dtmEvent, 0);
                    return Reply(command, ResultSuccess, dtmEvent);
                case Command.CheckCalibration:
                    return Reply(command, ResultSuccess, (byte)(_calibrated ? 1 : 0));
                default:
                    return Reply(command, ResultUnknownCommand);
            }
        }

        private static byte[] Reply(byte command, byte result, params byte[] data)
        {
            var reply = new byte[2 + data.Length];
            reply[0] = command;
            reply[1] = result;
            Array.Copy(data, 0, reply, 2, data.Length);
            return reply;
        }

        private static void AttenuationRange(Mode mode, out int min, out int max)
        {
            bool attenuated = mode == Mode.BleAttenuated || mode == Mode.DtmAttenuated ||
                              mode == Mode.PowerMeterAttenuated || mode == Mode.VariableAttenuator;
            min = attenuated ? InsertionLoss : 0;
            max = attenuated ? MaxAttenuation : 0;
        }

        /// <summary>
        /// The attenuation in the current mode's path: the setting held within the range, in whole
        /// steps above the insertion loss.
        /// </summary>
        private int EffectiveAttenuation()
        {
            int min, max;
            AttenuationRange(_mode, out min, out max);
            int clamped = Math.Min(Math.Max(_attenuation, min), max);
            return min + (clamped - min) / AttenuationStep * AttenuationStep;
        }

        /// <summary>
        /// The requested and the effective attenuation, both uint16 LE.
        /// </summary>
        private byte[] Attenuations()
        {
            var data = new byte[4];
            BufferAccess.WriteUInt16LittleEndian((ushort)_attenuation, data, 0);
            BufferAccess.WriteUInt16LittleEndian((ushort)EffectiveAttenuation(), data, 2);
            return data;
        }

        /// <summary>
        /// Power at the meter in half dBm: the DUT's transmit power, less the path's attenuation, while
        /// the DUT transmits; the noise floor otherwise.
        /// </summary>
        private int MeasuredPower()
        {
            if (_dutState != DutState.Transmitting)
                return NoiseFloorHalfDbm;
            return Math.Max(NoiseFloorHalfDbm, (_dutTxPower * 2000 - EffectiveAttenuation() * 2) / 1000);
        }

        /// <summary>
        /// The DUT's answer to a DTM 2-wire command: bits 15-14 command, 13-8 frequency (or control),
        /// 7-2 length (or parameter), 1-0 packet type. Packet type 3 of a transmitter test is the
        /// vendor command named by the length field: 0 carrier test, 2 set TX power to the signed
        /// value in the frequency field.
        /// </summary>
        private ushort Dtm(ushort command)
        {
            int type = command >> 14;
            int frequency = (command >> 8) & 0x3F;
            int length = (command >> 2) & 0x3F;
            int packetType = command & 0x03;
            switch (type)
            {
                case 0:
                    // Test setup: control 0 resets, 1 to 3 set the length bits, PHY and modulation.
                    if (frequency > 3)
                        return DtmStatusError;
                    if (frequency == 0)
                        _dutState = DutState.Idle;
                    return DtmStatusSuccess;
                case 1:
                    if (frequency > 39)
                        return DtmStatusError;
                    _dutState = DutState.Receiving;
                    return DtmStatusSuccess;
                case 2:
                    if (packetType == 3 && length == 2)
                    {
                        int power = frequency >= 32 ? frequency - 64 : frequency;
                        if (Array.IndexOf(DtmTxPowers, power) < 0)
                            return DtmStatusError;
                        _dutTxPower = power;
                        return DtmStatusSuccess;
                    }
                    if (frequency > 39 || packetType == 3 && length != 0)
                        return DtmStatusError;
                    _dutState = DutState.Transmitting;
                    return DtmStatusSuccess;
                default:
                    // Test end: the count of packets the DUT received; nothing here transmits to it.
                    _dutState = DutState.Idle;
                    return DtmPacketReport;
            }
        }
    }
}
