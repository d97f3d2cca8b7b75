using System;
using System.Collections.Generic;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.ATTClient;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.GAP;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.SM;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.System;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Protocol;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.ATTClient;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Connection;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.GAP;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.SM;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.System;

namespace Talralor.BleLibrary.BlueGiga.BGAPI
{
    /// <summary>
    /// Receive side of the hub: collects the bytes from the port into BGAPI packets (4-byte
    /// header, 11-bit payload length in the low bits of byte 0 and in byte 1), reports each packet
    /// on PacketReceived and raises the response or event it carries. Also the command builders
    /// the tasks use that the builder region does not hold.
    /// </summary>
    internal sealed partial class BgApiEventHub
    {
        private readonly List<byte> receiveBuffer = new List<byte>();

        /// <summary>
        /// Takes one byte from the port; a packet is handled as soon as its last byte arrives.
        /// </summary>
        internal void ReceiveByte(byte data)
        {
            receiveBuffer.Add(data);
            if (receiveBuffer.Count < 4)
            {
                return;
            }
            int length = 4 + (receiveBuffer[0] & 7) * 256 + receiveBuffer[1];
            if (receiveBuffer.Count < length)
            {
                return;
            }
            byte[] bytes = receiveBuffer.ToArray();
            receiveBuffer.Clear();
            CommandPacket packet = new CommandPacket(bytes, 0, bytes.Length);
            packetReceivedHandlers?.Invoke(this, packet);
            Dispatch(packet);
        }

        private void Dispatch(CommandPacket packet)
        {
            byte[] p = packet.Payload;
            bool isEvent = packet.MessageType != 0;
            switch ((isEvent ? 0x10000 : 0) | (packet.ClassId << 8) | packet.CommandCode)
            {
                // Responses
                case 0x0002: // system address get: address
                    addressGetResponseHandlers?.Invoke(this, new BluetoothAddressResponse(Bytes(p, 0, 6)));
                    break;
                case 0x0008: // system get info: major, minor, patch, build, link layer, protocol, hardware
                    getInfoResponseHandlers?.Invoke(this, new ConnectionParamsEventArgs(U16(p, 0), U16(p, 2), U16(p, 4), U16(p, 6), U16(p, 8), p[10], p[11]));
                    break;
                case 0x0300: // connection disconnect: connection, result
                    disconnectResponseHandlers?.Invoke(this, new ConnectionInfoResponse(p[0], U16(p, 1)));
                    break;
                case 0x0301: // connection get rssi: connection, rssi
                    getRssiResponseHandlers?.Invoke(this, new RssiResponse(p[0], (sbyte)p[1]));
                    break;
                case 0x0302: // connection update: connection, result
                    connectionUpdateResponseHandlers?.Invoke(this, new ChannelMapResponse(p[0], U16(p, 1)));
                    break;
                case 0x0401: // attclient read by group type: connection, result
                    readByGroupTypeResponseHandlers?.Invoke(this, new WriteResponse(p[0], U16(p, 1)));
                    break;
                case 0x0402: // attclient read by type
                    readByTypeResponseHandlers?.Invoke(this, new FindInfoResponse(p[0], U16(p, 1)));
                    break;
                case 0x0403: // attclient find information
                    findInformationResponseHandlers?.Invoke(this, new ReadByTypeResponse(p[0], U16(p, 1)));
                    break;
                case 0x0404: // attclient read by handle
                    readByHandleResponseHandlers?.Invoke(this, new ReadLongResponse(p[0], U16(p, 1)));
                    break;
                case 0x0405: // attclient attribute write
                    attributeWriteResponseHandlers?.Invoke(this, new PrepareWriteResponse(p[0], U16(p, 1)));
                    break;
                case 0x0406: // attclient write command
                    writeCommandResponseHandlers?.Invoke(this, new ExecuteWriteResponse(p[0], U16(p, 1)));
                    break;
                case 0x0408: // attclient read long
                    readLongResponseHandlers?.Invoke(this, new ReadMultipleResponse(p[0], U16(p, 1)));
                    break;
                case 0x0409: // attclient prepare write
                    prepareWriteResponseHandlers?.Invoke(this, new IndicateResponse(p[0], U16(p, 1)));
                    break;
                case 0x040A: // attclient execute write
                    executeWriteResponseHandlers?.Invoke(this, new NotifyResponse(p[0], U16(p, 1)));
                    break;
                case 0x0500: // sm encrypt start: handle, result
                    encryptStartResponseHandlers?.Invoke(this, new PasskeyResponse(p[0], U16(p, 1)));
                    break;
                case 0x0501: // sm set bondable mode
                    setBondableModeResponseHandlers?.Invoke(this, new PairingStartResponse());
                    break;
                case 0x0502: // sm delete bonding: result
                    deleteBondingResponseHandlers?.Invoke(this, new BondedDevicesResponse(U16(p, 0)));
                    break;
                case 0x0503: // sm set parameters
                    setParametersResponseHandlers?.Invoke(this, new BondClearResponse());
                    break;
                case 0x0603: // gap connect direct: result, connection handle
                    connectDirectResponseHandlers?.Invoke(this, new ScanDataResponse(U16(p, 0), p[2]));
                    break;

                // Events
                case 0x10000: // system boot: major, minor, patch, build, link layer, protocol, hardware
                    bootHandlers?.Invoke(this, new BootEvent(U16(p, 0), U16(p, 2), U16(p, 4), U16(p, 6), U16(p, 8), p[10], p[11]));
                    break;
                case 0x10004: // system script failure: address, reason
                    scriptFailureHandlers?.Invoke(this, new TimeoutEvent(U16(p, 0), U16(p, 2)));
                    break;
                case 0x10006: // system protocol error: reason
                    protocolErrorHandlers?.Invoke(this, new ClockSyncEvent(U16(p, 0)));
                    break;
                case 0x10300: // connection status: connection, flags, address, address type, interval, timeout, latency, bonding
                    connectionStatusHandler?.Invoke(this, new ConnectionEstablishedEvent(p[0], p[1], Bytes(p, 2, 6), p[8], U16(p, 9), U16(p, 11), U16(p, 13), p[15]));
                    break;
                case 0x10304: // connection disconnected: connection, reason
                    disconnectedHandlers?.Invoke(this, new ConnectionUpdateEvent(p[0], U16(p, 1)));
                    break;
                case 0x10401: // attclient procedure completed: connection, result, characteristic handle
                    procedureCompletedHandlers?.Invoke(this, new FindInformationFoundEvent(p[0], U16(p, 1), U16(p, 3)));
                    break;
                case 0x10402: // attclient group found: connection, start, end, uuid
                    groupFoundHandlers?.Invoke(this, new AttributeReadEvent(p[0], U16(p, 1), U16(p, 3), Bytes(p, 6, p[5])));
                    break;
                case 0x10404: // attclient find information found: connection, handle, uuid
                    findInformationFoundHandlers?.Invoke(this, new AttributeNotificationEvent(p[0], U16(p, 1), Bytes(p, 4, p[3])));
                    break;
                case 0x10405: // attclient attribute value: connection, handle, type, value
                    attributeValueHandlers?.Invoke(this, new AttributeIndicationEvent(p[0], U16(p, 1), p[3], Bytes(p, 5, p[4])));
                    break;
                case 0x10501: // sm bonding fail: handle, result
                    bondingFailHandlers?.Invoke(this, new PasskeyRequestEvent(p[0], U16(p, 1)));
                    break;
                case 0x10502: // sm passkey display: handle, passkey
                    passkeyDisplayHandlers?.Invoke(this, new PasskeyDisplayEvent(p[0], BitConverter.ToUInt32(p, 1)));
                    break;
                case 0x10503: // sm passkey request: handle
                    passkeyRequestHandlers?.Invoke(this, new EncryptionChangedEvent(p[0]));
                    break;
                case 0x10504: // sm bond status: bond, key size, mitm, keys
                    bondStatusHandlers?.Invoke(this, new BondingResultEvent(p[0], p[1], p[2], p[3]));
                    break;
                case 0x10600: // gap scan response: rssi, packet type, sender, address type, bond, data
                    scanResponseHandlers?.Invoke(this, new AdvertisementEvent((sbyte)p[0], p[1], Bytes(p, 2, 6), p[8], p[9], Bytes(p, 11, p[10])));
                    break;
            }
        }

        private static ushort U16(byte[] data, int offset)
        {
            return (ushort)(data[offset] | data[offset + 1] << 8);
        }

        private static byte[] Bytes(byte[] data, int offset, int count)
        {
            byte[] result = new byte[count];
            Array.Copy(data, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// GAP end procedure; the argument is not part of the command.
        /// </summary>
        internal byte[] BuildEndProcedureCommand(byte procedure)
        {
            return BuildEndProcedureCommand();
        }

        internal byte[] BuildAddressGetCommand()
        {
            return new byte[] { 0x00, 0x00, 0x00, 0x02 };
        }

        internal byte[] BuildGetInfoCommand()
        {
            return new byte[] { 0x00, 0x00, 0x00, 0x08 };
        }

        internal byte[] BuildDisconnectCommand(byte connection)
        {
            return new byte[] { 0x00, 0x01, 0x03, 0x00, connection };
        }

        internal byte[] BuildGetRssiCommand(byte connection)
        {
            return new byte[] { 0x00, 0x01, 0x03, 0x01, connection };
        }

        internal byte[] BuildConnectionUpdateCommand(byte connection, ushort intervalMin, ushort intervalMax, ushort latency, ushort timeout)
        {
            return new byte[] { 0x00, 0x09, 0x03, 0x02, connection, (byte)intervalMin, (byte)(intervalMin >> 8), (byte)intervalMax, (byte)(intervalMax >> 8), (byte)latency, (byte)(latency >> 8), (byte)timeout, (byte)(timeout >> 8) };
        }

        internal byte[] BuildReadByGroupTypeCommand(byte connection, ushort start, ushort end, byte[] uuid)
        {
            byte[] _message = new byte[10 + uuid.Length];
            Array.Copy(new byte[] { 0x00, (byte)(6 + uuid.Length), 0x04, 0x01, connection, (byte)start, (byte)(start >> 8), (byte)end, (byte)(end >> 8), (byte)uuid.Length }, 0, _message, 0, 10);
            Array.Copy(uuid, 0, _message, 10, uuid.Length);
            return _message;
        }

        internal byte[] BuildReadByTypeCommand(byte connection, ushort start, ushort end, byte[] uuid)
        {
            byte[] _message = BuildReadByGroupTypeCommand(connection, start, end, uuid);
            _message[3] = 0x02;
            return _message;
        }

        internal byte[] BuildFindInformationCommand(byte connection, ushort start, ushort end)
        {
            return new byte[] { 0x00, 0x05, 0x04, 0x03, connection, (byte)start, (byte)(start >> 8), (byte)end, (byte)(end >> 8) };
        }
    }
}
