// Stand-in: the BriraVo dongle's per-connection tasks (GAPC and GATTC) towards the simulated peripheral.
// Not part of the project; see BriraVoDongle.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;

namespace Stubs.BriraVo
{
    /// <summary>One connection between the dongle and the simulated peripheral.</summary>
    internal sealed class Link
    {
        public byte Index;
        public SimulatedPeripheral Peripheral;
        public ushort Interval;
        public ushort Latency;
        public ushort Timeout;
        public ushort Mtu = 23;
        public GapRate TxPhy = GapRate.GAP_RATE_LE_1MBPS;
        public GapRate RxPhy = GapRate.GAP_RATE_LE_1MBPS;
        public byte Auth;
        public bool Encrypted;
        public readonly Dictionary<ushort, ushort> Cccd = new Dictionary<ushort, ushort>();
        public GapcPairing Pairing;
        public byte PairingAuth;
        public GapKdist InitiatorKeys;
        public PeripheralBond NewBond;
        public bool AwaitingTk;
        public bool AwaitingNc;
        public bool AwaitingCentralLtk;
        public TaskCompletionSource<bool> ParameterRequest;
        public ushort[] RequestedParameters;
    }

    public sealed partial class BriraVoDongle
    {
        private void GapcComplete(Link l, GapcOperation operation, HostStackErrorCode status) =>
            Send(MessageId.GAPC_CMP_EVT, TaskType.TASK_ID_GAPC, l.Index, new GapcCmpEvt(operation, status).Encode());

        private void GattcComplete(Link l, GattcOperation operation, HostStackErrorCode status, ushort seqNum) =>
            Send(MessageId.GATTC_CMP_EVT, TaskType.TASK_ID_GATTC, l.Index, new DataBlock { (byte)operation, (byte)status, seqNum });

        private void SendDisconnected(Link l, byte reason)
        {
            links.Remove(l.Index);
            Send(MessageId.GAPC_DISCONNECT_IND, TaskType.TASK_ID_GAPC, l.Index, new DataBlock { (ushort)l.Index, reason });
        }

        #region GAPC

        private void HandleGapc(Link l, MessageId id, byte[] p)
        {
            switch (id)
            {
                case MessageId.GAPC_CONNECTION_CFM:
                {
                    // Local CSRK, local sign counter, remote CSRK, remote sign counter, then auth.
                    l.Auth = p[40];
                    break;
                }
                case MessageId.GAPC_DISCONNECT_CMD:
                    SendDisconnected(l, LocalHostTerminated);
                    GapcComplete(l, GapcOperation.GAPC_DISCONNECT, HostStackErrorCode.GAP_ERR_NO_ERROR);
                    break;
                case MessageId.GAPC_GET_INFO_CMD:
                    if ((GapcOperation)p[0] != GapcOperation.GAPC_GET_CON_RSSI)
                    {
                        GapcComplete(l, (GapcOperation)p[0], HostStackErrorCode.GAP_ERR_NOT_SUPPORTED);
                        break;
                    }
                    Send(MessageId.GAPC_CON_RSSI_IND, TaskType.TASK_ID_GAPC, l.Index, new[] { (byte)l.Peripheral.Rssi });
                    GapcComplete(l, GapcOperation.GAPC_GET_CON_RSSI, HostStackErrorCode.GAP_ERR_NO_ERROR);
                    break;
                case MessageId.GAPC_PARAM_UPDATE_CMD:
                {
                    var r = new Reader(p, 1);
                    r.U8();
                    var intervalMin = r.U16();
                    var intervalMax = r.U16();
                    var latency = r.U16();
                    var timeout = r.U16();
                    if (!ValidParameters(intervalMin, intervalMax, latency, timeout))
                    {
                        GapcComplete(l, GapcOperation.GAPC_UPDATE_PARAMS, HostStackErrorCode.GAP_ERR_INVALID_PARAM);
                        break;
                    }
                    ApplyParameters(l, intervalMin, latency, timeout);
                    GapcComplete(l, GapcOperation.GAPC_UPDATE_PARAMS, HostStackErrorCode.GAP_ERR_NO_ERROR);
                    break;
                }
                case MessageId.GAPC_PARAM_UPDATE_CFM:
                {
                    var request = l.ParameterRequest;
                    l.ParameterRequest = null;
                    if (request == null)
                        break;
                    var accepted = p[0] != 0;
                    if (accepted)
                        ApplyParameters(l, l.RequestedParameters[0], l.RequestedParameters[2], l.RequestedParameters[3]);
                    request.TrySetResult(accepted);
                    break;
                }
                case MessageId.GAPC_SET_LE_PKT_SIZE_CMD:
                {
                    var r = new Reader(p, 1);
                    var txOctets = r.U16();
                    if (txOctets < 27 || txOctets > 251)
                    {
                        GapcComplete(l, GapcOperation.GAPC_SET_LE_PKT_SIZE, HostStackErrorCode.GAP_ERR_INVALID_PARAM);
                        break;
                    }
                    // Each direction carries what both ends can handle: the dongle sends up to the
                    // requested octets, the peripheral up to its own maximum.
                    var tx = Math.Min(txOctets, l.Peripheral.MaxDataLength);
                    var rx = Math.Min((ushort)251, l.Peripheral.MaxDataLength);
                    Send(MessageId.GAPC_LE_PKT_SIZE_IND, TaskType.TASK_ID_GAPC, l.Index,
                        new DataBlock { tx, (ushort)(8 * (14 + tx)), rx, (ushort)(8 * (14 + rx)) });
                    GapcComplete(l, GapcOperation.GAPC_SET_LE_PKT_SIZE, HostStackErrorCode.GAP_ERR_NO_ERROR);
                    break;
                }
                case MessageId.GAPC_SET_PHY_CMD:
                {
                    var tx = ChoosePhy(l, (GapRate)p[1]);
                    var rx = ChoosePhy(l, (GapRate)p[2]);
                    if (tx == GapRate.GAP_RATE_ANY || rx == GapRate.GAP_RATE_ANY)
                    {
                        GapcComplete(l, GapcOperation.GAPC_SET_PHY, HostStackErrorCode.GAP_ERR_NOT_SUPPORTED);
                        break;
                    }
                    l.TxPhy = tx;
                    l.RxPhy = rx;
                    Send(MessageId.GAPC_LE_PHY_IND, TaskType.TASK_ID_GAPC, l.Index, new[] { (byte)tx, (byte)rx });
                    GapcComplete(l, GapcOperation.GAPC_SET_PHY, HostStackErrorCode.GAP_ERR_NO_ERROR);
                    break;
                }
                case MessageId.GAPC_BOND_CMD:
                {
                    var offset = (1 + GapcPairing.Alignment - 1) / GapcPairing.Alignment * GapcPairing.Alignment;
                    StartPairing(l, new GapcPairing(p, ref offset));
                    break;
                }
                case MessageId.GAPC_BOND_CFM:
                {
                    var offset = (2 + GapcBondCfmData.Alignment - 1) / GapcBondCfmData.Alignment * GapcBondCfmData.Alignment;
                    ContinuePairing(l, (GapcBond)p[0], p[1] != 0, new GapcBondCfmData(p, ref offset));
                    break;
                }
                case MessageId.GAPC_ENCRYPT_CMD:
                {
                    var offset = (1 + GapcLtk.Alignment - 1) / GapcLtk.Alignment * GapcLtk.Alignment;
                    var ltk = new GapcLtk(p, ref offset);
                    var bond = l.Peripheral.FindBond(Address.Reverse().ToArray());
                    // The peripheral finds the key by EDIV and Rand; without a match it answers that
                    // the key is missing and the link stays unencrypted.
                    if (bond == null || bond.Ediv != ltk.Ediv || !bond.Rand.SequenceEqual(ltk.Randnb.ArrayInst) || !bond.Ltk.SequenceEqual(ltk.Ltk.ArrayInst))
                    {
                        GapcComplete(l, GapcOperation.GAPC_ENCRYPT, HostStackErrorCode.LL_ERR_PIN_MISSING);
                        break;
                    }
                    l.Encrypted = true;
                    Send(MessageId.GAPC_ENCRYPT_IND, TaskType.TASK_ID_GAPC, l.Index, new[] { bond.Auth });
                    GapcComplete(l, GapcOperation.GAPC_ENCRYPT, HostStackErrorCode.GAP_ERR_NO_ERROR);
                    break;
                }
                default:
                    log.WarnFormat("Unsupported GAPC message {0}", id);
                    break;
            }
        }

        private static bool ValidParameters(ushort intervalMin, ushort intervalMax, ushort latency, ushort timeout) =>
            intervalMin >= 6 && intervalMin <= intervalMax && intervalMax <= 3200 && latency <= 499
            && timeout >= 10 && timeout <= 3200 && timeout * 8 > (1 + latency) * intervalMax * 2;

        private void ApplyParameters(Link l, ushort interval, ushort latency, ushort timeout)
        {
            l.Interval = interval;
            l.Latency = latency;
            l.Timeout = timeout;
            Send(MessageId.GAPC_PARAM_UPDATED_IND, TaskType.TASK_ID_GAPC, l.Index, new DataBlock { interval, latency, timeout });
        }

        private static GapRate ChoosePhy(Link l, GapRate wanted)
        {
            if (wanted == GapRate.GAP_RATE_ANY)
                return l.Peripheral.Supports2MPhy ? GapRate.GAP_RATE_LE_2MBPS : GapRate.GAP_RATE_LE_1MBPS;
            if ((wanted & GapRate.GAP_RATE_LE_2MBPS) != 0 && l.Peripheral.Supports2MPhy)
                return GapRate.GAP_RATE_LE_2MBPS;
            return (wanted & GapRate.GAP_RATE_LE_1MBPS) != 0 ? GapRate.GAP_RATE_LE_1MBPS : GapRate.GAP_RATE_ANY;
        }

        // Legacy pairing with a display-only responder (Bluetooth Core, Vol 3, Part H, 2.3.5.1): a
        // central that can type enters the passkey when either side asks for MITM protection; other
        // centrals pair with just works. When both sides ask for secure connections and the
        // peripheral supports them, a central that can display and answer yes or no compares the
        // number both sides show instead (numeric comparison).
        private void StartPairing(Link l, GapcPairing request)
        {
            if (l.Pairing != null)
            {
                GapcComplete(l, GapcOperation.GAPC_BOND, HostStackErrorCode.GAP_ERR_COMMAND_DISALLOWED);
                return;
            }
            var peripheral = l.Peripheral;
            var bond = (byte)request.Auth & (byte)GapAuthBond;
            var mitm = ((byte)request.Auth & GapAuthMitm) != 0 || peripheral.RequireMitm;
            var keyboard = request.Iocap == GapIoCap.GAP_IO_CAP_KB_ONLY || request.Iocap == GapIoCap.GAP_IO_CAP_KB_DISPLAY;
            var yesNo = request.Iocap == GapIoCap.GAP_IO_CAP_DISPLAY_YES_NO || request.Iocap == GapIoCap.GAP_IO_CAP_KB_DISPLAY;
            var secureConnections = ((byte)request.Auth & GapAuthSecureConnections) != 0 && peripheral.SecureConnections;
            l.Pairing = request;
            l.InitiatorKeys = request.IkeyDist & GapKdist.GAP_KDIST_ENCKEY;
            if (mitm && secureConnections && yesNo)
            {
                // The peripheral's user confirms the number on its side; the central's answer decides.
                l.PairingAuth = (byte)(bond | GapAuthMitm | GapAuthSecureConnections);
                l.AwaitingNc = true;
                SendBondRequest(l, GapcBond.GAPC_NC_EXCH, new GapcBondReqData(new GapcNc(BitConverter.GetBytes((uint)RandomNumberGenerator.GetInt32(1000000)))));
                return;
            }
            l.PairingAuth = (byte)(bond | (mitm && keyboard ? GapAuthMitm : 0));
            if (mitm && keyboard)
            {
                l.AwaitingTk = true;
                SendBondRequest(l, GapcBond.GAPC_TK_EXCH, new GapcBondReqData(GapTkType.GAP_TK_KEY_ENTRY));
                return;
            }
            DistributeKeys(l);
        }

        private void ContinuePairing(Link l, GapcBond request, bool accept, GapcBondCfmData data)
        {
            if (request == GapcBond.GAPC_TK_EXCH && l.AwaitingTk)
            {
                l.AwaitingTk = false;
                if (!accept)
                {
                    PairingFailed(l, HostStackErrorCode.SMP_ERROR_LOC_PASSKEY_ENTRY_FAILED);
                    return;
                }
                // The TK is the passkey as a 128-bit number, least significant byte first.
                var tk = new byte[16];
                BitConverter.GetBytes(l.Peripheral.Passkey).CopyTo(tk, 0);
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(tk, 0, 4);
                if (!data.CsrkOrTk.ArrayInst.SequenceEqual(tk))
                {
                    PairingFailed(l, HostStackErrorCode.SMP_ERROR_REM_CONF_VAL_FAILED);
                    return;
                }
                DistributeKeys(l);
            }
            else if (request == GapcBond.GAPC_NC_EXCH && l.AwaitingNc)
            {
                l.AwaitingNc = false;
                if (!accept)
                {
                    PairingFailed(l, SmpErrorLocalNumericComparisonFailed);
                    return;
                }
                DistributeKeys(l);
            }
            else if (request == GapcBond.GAPC_LTK_EXCH && l.AwaitingCentralLtk)
            {
                l.AwaitingCentralLtk = false;
                if (!accept || data.Ltk == null)
                {
                    PairingFailed(l, HostStackErrorCode.SMP_ERROR_LOC_UNSPECIFIED_REASON);
                    return;
                }
                FinishPairing(l);
            }
        }

        // The responder distributes first: its LTK with EDIV and Rand, then its IRK with its identity
        // address; then the initiator's LTK is asked for when the initiator offered one.
        private void DistributeKeys(Link l)
        {
            var peripheral = l.Peripheral;
            var keySize = Math.Min((byte)16, l.Pairing.KeySize);
            var responderKeys = l.Pairing.RkeyDist;
            l.NewBond = new PeripheralBond { CentralAddress = Address.Reverse().ToArray(), Auth = l.PairingAuth, KeySize = keySize };
            if ((responderKeys & GapKdist.GAP_KDIST_ENCKEY) != 0)
            {
                l.NewBond.Ltk = RandomNumberGenerator.GetBytes(16);
                l.NewBond.Ediv = BitConverter.ToUInt16(RandomNumberGenerator.GetBytes(2), 0);
                l.NewBond.Rand = RandomNumberGenerator.GetBytes(8);
                SendBondIndication(l, GapcBond.GAPC_LTK_EXCH, new GapcBondData(new GapcLtk(new GapSecKey(l.NewBond.Ltk), l.NewBond.Ediv, new RandNb(l.NewBond.Rand), keySize)));
            }
            if ((responderKeys & GapKdist.GAP_KDIST_IDKEY) != 0)
            {
                var identity = new GapBdaddr(new BdAddr(peripheral.IdentityAddress.Reverse().ToArray()), peripheral.IdentityAddressType);
                SendBondIndication(l, GapcBond.GAPC_IRK_EXCH, new GapcBondData(new GapcIrk(new GapSecKey(peripheral.Irk), identity)));
            }
            if (l.InitiatorKeys != 0)
            {
                l.AwaitingCentralLtk = true;
                SendBondRequest(l, GapcBond.GAPC_LTK_EXCH, new GapcBondReqData(keySize));
                return;
            }
            FinishPairing(l);
        }

        private void FinishPairing(Link l)
        {
            l.Encrypted = true;
            l.Auth = l.PairingAuth;
            if ((l.PairingAuth & GapAuthBond) != 0 && l.NewBond.Ltk != null)
                l.Peripheral.StoreBond(l.NewBond);
            l.Pairing = null;
            SendBondIndication(l, GapcBond.GAPC_PAIRING_SUCCEED, new GapcBondData(new GapcBondAuth((GapAuth)l.PairingAuth, l.NewBond.Ltk != null ? (byte)1 : (byte)0)));
            GapcComplete(l, GapcOperation.GAPC_BOND, HostStackErrorCode.GAP_ERR_NO_ERROR);
        }

        private void PairingFailed(Link l, HostStackErrorCode reason)
        {
            l.Pairing = null;
            l.AwaitingTk = false;
            l.AwaitingCentralLtk = false;
            SendBondIndication(l, GapcBond.GAPC_PAIRING_FAILED, new GapcBondData(reason));
            GapcComplete(l, GapcOperation.GAPC_BOND, reason);
        }

        private void SendBondRequest(Link l, GapcBond request, GapcBondReqData data)
        {
            var b = new DataBlock { (byte)request };
            while (b.Count % GapcBondReqData.Alignment != 0)
                b.Add((byte)0);
            b.Add(data);
            Send(MessageId.GAPC_BOND_REQ_IND, TaskType.TASK_ID_GAPC, l.Index, b);
        }

        private void SendBondIndication(Link l, GapcBond info, GapcBondData data)
        {
            var b = new DataBlock { (byte)info };
            while (b.Count % GapcBondData.Alignment != 0)
                b.Add((byte)0);
            b.Add(data);
            Send(MessageId.GAPC_BOND_IND, TaskType.TASK_ID_GAPC, l.Index, b);
        }

        #endregion

        #region GATTC

        private void HandleGattc(Link l, MessageId id, byte[] p)
        {
            var gatt = l.Peripheral.Gatt;
            switch (id)
            {
                case MessageId.GATTC_EXC_MTU_CMD:
                {
                    var seqNum = new Reader(p, 1).U16();
                    l.Mtu = Math.Max((ushort)23, Math.Min(maxMtu, l.Peripheral.MaxMtu));
                    Send(MessageId.GATTC_MTU_CHANGED_IND, TaskType.TASK_ID_GATTC, l.Index, new DataBlock { l.Mtu, seqNum });
                    GattcComplete(l, GattcOperation.GATTC_MTU_EXCH, HostStackErrorCode.GAP_ERR_NO_ERROR, seqNum);
                    break;
                }
                case MessageId.GATTC_DISC_CMD:
                {
                    var operation = (GattcOperation)p[0];
                    var r = new Reader(p, 2);
                    var seqNum = r.U16();
                    var start = r.U16();
                    var end = r.U16();
                    var found = 0;
                    foreach (var a in gatt.Range(start, end))
                    {
                        var b = new DataBlock();
                        if (operation == GattcOperation.GATTC_DISC_ALL_SVC && a.IsType(GattTable.PrimaryService))
                        {
                            b.Add(a.Handle);
                            b.Add(gatt.ServiceEnd(a.Handle));
                            b.Add((byte)a.Value.Length);
                            b.Add(a.Value);
                            Send(MessageId.GATTC_DISC_SVC_IND, TaskType.TASK_ID_GATTC, l.Index, b);
                        }
                        else if (operation == GattcOperation.GATTC_DISC_ALL_CHAR && a.IsType(GattTable.CharacteristicDeclaration))
                        {
                            b.Add(a.Handle);
                            b.Add((ushort)(a.Value[1] | a.Value[2] << 8));
                            b.Add(a.Value[0]);
                            b.Add((byte)(a.Value.Length - 3));
                            b.Add(a.Value.Skip(3).ToArray());
                            Send(MessageId.GATTC_DISC_CHAR_IND, TaskType.TASK_ID_GATTC, l.Index, b);
                        }
                        else if (operation == GattcOperation.GATTC_DISC_DESC_CHAR)
                        {
                            b.Add(a.Handle);
                            b.Add((byte)a.Type.Length);
                            b.Add(a.Type);
                            Send(MessageId.GATTC_DISC_CHAR_DESC_IND, TaskType.TASK_ID_GATTC, l.Index, b);
                        }
                        else
                        {
                            continue;
                        }
                        found++;
                    }
                    if (operation != GattcOperation.GATTC_DISC_ALL_SVC && operation != GattcOperation.GATTC_DISC_ALL_CHAR && operation != GattcOperation.GATTC_DISC_DESC_CHAR)
                        GattcComplete(l, operation, HostStackErrorCode.ATT_ERR_REQUEST_NOT_SUPPORTED, seqNum);
                    else
                        GattcComplete(l, operation, found > 0 ? HostStackErrorCode.GAP_ERR_NO_ERROR : HostStackErrorCode.ATT_ERR_ATTRIBUTE_NOT_FOUND, seqNum);
                    break;
                }
                case MessageId.GATTC_READ_CMD:
                {
                    var r = new Reader(p, 2);
                    var seqNum = r.U16();
                    r.Align(GattcReadReq.Alignment);
                    var read = new GattcReadSimple(p, ref r.Offset);
                    var a = gatt.Find(read.Handle);
                    var status = Check(l, a, a != null && a.Readable);
                    if (status == HostStackErrorCode.GAP_ERR_NO_ERROR && read.Offset > Value(l, a).Length)
                        status = HostStackErrorCode.ATT_ERR_INVALID_OFFSET;
                    if (status == HostStackErrorCode.GAP_ERR_NO_ERROR)
                    {
                        // A simple read returns what fits into one ATT response (MTU - 1 bytes).
                        var value = Value(l, a).Skip(read.Offset).Take(l.Mtu - 1).ToArray();
                        var b = new DataBlock { read.Handle, read.Offset, (ushort)value.Length };
                        b.Add(value);
                        Send(MessageId.GATTC_READ_IND, TaskType.TASK_ID_GATTC, l.Index, b);
                    }
                    GattcComplete(l, GattcOperation.GATTC_READ, status, seqNum);
                    break;
                }
                case MessageId.GATTC_WRITE_CMD:
                {
                    var operation = (GattcOperation)p[0];
                    var r = new Reader(p, 2);
                    var seqNum = r.U16();
                    var handle = r.U16();
                    var offset = r.U16();
                    var length = r.U16();
                    r.U16();
                    var value = r.Rest().Take(length).ToArray();
                    var a = gatt.Find(handle);
                    Action served = null;
                    var permitted = a != null && (a.IsType(GattTable.ClientCharacteristicConfiguration) || a.Properties == GattProperties.None
                        ? a.Writable
                        : (a.Properties & (operation == GattcOperation.GATTC_WRITE_NO_RESPONSE ? GattProperties.WriteWithoutResponse : GattProperties.Write)) != 0);
                    var status = Check(l, a, permitted);
                    if (status == HostStackErrorCode.GAP_ERR_NO_ERROR && (offset > 0 || value.Length > 512 || (a.IsType(GattTable.ClientCharacteristicConfiguration) && value.Length != 2)))
                        status = HostStackErrorCode.ATT_ERR_INVALID_ATTRIBUTE_VAL_LEN;
                    if (status == HostStackErrorCode.GAP_ERR_NO_ERROR)
                    {
                        if (a.IsType(GattTable.ClientCharacteristicConfiguration))
                            l.Cccd[handle] = (ushort)(value[0] | value[1] << 8);
                        else
                            a.Value = value;
                        var written = new KeyValuePair<ushort, byte[]>(handle, value);
                        Task.Run(() => l.Peripheral.RaiseValueWritten(written));
                        served = () => l.Peripheral.ServeWrite(handle, value);
                    }
                    // A write command gets no answer from the peer; the dongle completes it once sent.
                    if (operation == GattcOperation.GATTC_WRITE_NO_RESPONSE)
                        status = HostStackErrorCode.GAP_ERR_NO_ERROR;
                    GattcComplete(l, operation, status, seqNum);
                    // A service of the peripheral (DFU) acts on the written value in order of
                    // arrival, after the write is answered.
                    served?.Invoke();
                    break;
                }
                case MessageId.GATTC_EVENT_CFM:
                    l.Peripheral.IndicationsConfirmed++;
                    break;
                default:
                    log.WarnFormat("Unsupported GATTC message {0}", id);
                    break;
            }
        }

        // The attribute must exist and allow the access; a protected one needs an encrypted link
        // (insufficient authentication before pairing, insufficient encryption after it).
        private HostStackErrorCode Check(Link l, GattAttribute a, bool permitted)
        {
            if (a == null)
                return HostStackErrorCode.ATT_ERR_INVALID_HANDLE;
            if (!permitted)
                return a.Readable ? HostStackErrorCode.ATT_ERR_WRITE_NOT_PERMITTED : HostStackErrorCode.ATT_ERR_READ_NOT_PERMITTED;
            if (a.NeedsEncryption && !l.Encrypted)
                return l.Peripheral.FindBond(Address.Reverse().ToArray()) != null ? HostStackErrorCode.ATT_ERR_INSUFF_ENC : HostStackErrorCode.ATT_ERR_INSUFF_AUTHEN;
            return HostStackErrorCode.GAP_ERR_NO_ERROR;
        }

        private static byte[] Value(Link l, GattAttribute a)
        {
            if (!a.IsType(GattTable.ClientCharacteristicConfiguration))
                return a.Value;
            l.Cccd.TryGetValue(a.Handle, out var cccd);
            return new[] { (byte)cccd, (byte)(cccd >> 8) };
        }

        #endregion

        #region From the peripheral

        internal int SendValueChanged(SimulatedPeripheral peripheral, ushort valueHandle, byte[] value)
        {
            lock (sync)
            {
                var l = links.Values.FirstOrDefault(x => x.Peripheral == peripheral);
                if (l == null)
                    return 0;
                var attribute = peripheral.Gatt.Find(valueHandle);
                var cccdHandle = (ushort)(valueHandle + 1);
                var cccd = peripheral.Gatt.Find(cccdHandle);
                if (cccd == null || !cccd.IsType(GattTable.ClientCharacteristicConfiguration) || !l.Cccd.TryGetValue(cccdHandle, out var bits))
                    return 0;
                var data = value.Take(l.Mtu - 3).ToArray();
                var sent = 0;
                if ((bits & 0x0001) != 0 && (attribute.Properties & GattProperties.Notify) != 0)
                {
                    var b = new DataBlock { (byte)GattcOperation.GATTC_NOTIFY, (byte)0, (ushort)data.Length, valueHandle };
                    b.Add(data);
                    Send(MessageId.GATTC_EVENT_IND, TaskType.TASK_ID_GATTC, l.Index, b);
                    sent++;
                }
                if ((bits & 0x0002) != 0 && (attribute.Properties & GattProperties.Indicate) != 0)
                {
                    var b = new DataBlock { (byte)GattcOperation.GATTC_INDICATE, (byte)0, (ushort)data.Length, valueHandle };
                    b.Add(data);
                    Send(MessageId.GATTC_EVENT_REQ_IND, TaskType.TASK_ID_GATTC, l.Index, b);
                    sent++;
                }
                return sent;
            }
        }

        internal void PeerDisconnect(SimulatedPeripheral peripheral, byte reason)
        {
            lock (sync)
            {
                var l = links.Values.FirstOrDefault(x => x.Peripheral == peripheral);
                if (l != null)
                    SendDisconnected(l, reason);
            }
        }

        internal Task<bool> PeerParameterRequest(SimulatedPeripheral peripheral, ushort intervalMin, ushort intervalMax, ushort latency, ushort timeout)
        {
            lock (sync)
            {
                var l = links.Values.FirstOrDefault(x => x.Peripheral == peripheral) ?? throw new InvalidOperationException("Not connected");
                l.ParameterRequest = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                l.RequestedParameters = new[] { intervalMin, intervalMax, latency, timeout };
                Send(MessageId.GAPC_PARAM_UPDATE_REQ_IND, TaskType.TASK_ID_GAPC, l.Index, new DataBlock { intervalMin, intervalMax, latency, timeout });
                return l.ParameterRequest.Task;
            }
        }

        #endregion
    }
}
