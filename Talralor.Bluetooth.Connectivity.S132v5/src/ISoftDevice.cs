/*
 * Declares the host-side interface to a SoftDevice: a transport, timing settings, a log, an event
 * for incoming BLE events, and one method per command, grouped by service in the order of
 * BleCommandId, whose entries the names mirror (BleGapAdvStart against SD_BLE_GAP_ADV_START).
 * Every command method returns a Result, where NRF_SUCCESS is 0, and hands back data only through
 * out or ref parameters. The GATT Client methods, BleL2capChRx and the stop and cancel methods
 * have neither, so the call itself yields only a status. BleL2capChSetup takes its local CID by
 * ref, so a value goes in and may come back changed. The interface extends IDisposable, so an
 * instance should be disposed when no longer needed.
 */
using Talralor.Bluetooth.Connectivity.S132v5.Cryptography.Ecc;
using Talralor.Bluetooth.Connectivity.S132v5.Gap;
using Talralor.Bluetooth.Connectivity.S132v5.Gatts;
using Talralor.Bluetooth.Connectivity.S132v5.Gattc;
using Talralor.Bluetooth.Connectivity.S132v5.L2cap;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Connectivity.Transport;
using System;
using System.Collections.Generic;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Connectivity.S132v5
{
    public interface ISoftdevice : IDisposable
    {
        /// <summary>
        /// Only readable through this interface; callers cannot swap the transport.
        /// </summary>
        ITransport Transport { get; }

        int ResponseTimeout { get; set; }
        int EventDispatchDurationLimit { get; set; }
        ILog Log { get; }

        event EventHandler<BleEventReceivedEventArgs> EventReceived;

        Result EcbBlockEncrypt(byte[] key, byte[] clearText, out byte[] cipherText);

        Result TempGet(out int temperature);

        // Bluetooth service 
        Result BleEnable();
        Result BleCfgSet(BleCfgId id, BleCfg configuration);
        /// <summary>
        /// The uuid bytes go in and the assigned type comes back through uuidType; how many
        /// vendor-specific UUIDs fit is configured through BleCfgSet, with Constants giving a
        /// default of 10 and a maximum of 254.
        /// </summary>
        Result BleUuidVsAdd(byte[] uuid, out byte uuidType);

        // Bluetooth GAP APIs.
        Result BleGapAddrSet(BleGapAddress address);
        Result BleGapAddrGet(out BleGapAddress address);
        Result BleGapWhitelistSet(IEnumerable<BleGapAddress> list);
        Result BleGapDeviceIdentitiesSet(IEnumerable<BleGapIdKey> list);
        Result BleGapPrivacySet(BleGapPrivacyParams privacyParams);

        // GAP Peripheral Role.
        Result BleGapAdvDataSet(byte[] advData, byte[] srData);
        /// <summary>
        /// This overload takes no connection configuration tag; Constants defines
        /// BLE_CONN_CFG_TAG_DEFAULT as 0.
        /// </summary>
        Result BleGapAdvStart(BleGapAdvParams advParams);
        Result BleGapAdvStart(BleGapAdvParams advParams, byte connCfgTag);
        Result BleGapAdvStop();

        // GAP Central and Peripheral Role.
        Result BleGapConnParamUpdate(ushort connHandle, BleGapConnParams connParams);
        /// <summary>
        /// statusCode is an HCI error code, the reason given for the disconnect; Constants defines
        /// BLE_CONN_HANDLE_ALL (0xFFFE) and BLE_CONN_HANDLE_INVALID (0xFFFF) as special connection
        /// handle values.
        /// </summary>
        Result BleGapDisconnect(ushort connHandle, HciErrorCode statusCode);
        Result BleGapTxPowerSet(sbyte power);
        Result BleGapAppearanceSet(BleAppearance appearance);
        Result BleGapAppearanceGet(out BleAppearance appearance);
        Result BleGapPpcpSet(BleGapConnParams connParams);
        Result BleGapPpcpGet(out BleGapConnParams connParams);
        Result BleGapDeviceNameSet(BleGapConnSecMode writePermission, string name);
        Result BleGapDeviceNameGet(out string name);
        Result BleGapAuthenticate(ushort connHandle, BleGapSecParams secParams);
        Result BleGapSecParamsReply(ushort connHandle, BleGapSecStatus securityStatus, BleGapSecParams securityParameter, BleGapSecKeyset securityKeyset);
        Result BleGapAuthKeyReply(ushort connHandle, BleGapAuthKeyType keyType, byte[] key);
        Result BleGapEncrypt(ushort connHandle, BleGapMasterId masterId, BleGapEncInfo encInfo);
        Result BleGapLescDhKeyReply(ushort connHandle, BleGapLescDhKey dhKey);
        Result BleGapKeypressNotify(ushort connHandle, BleGapKeypressNotificationType keypressNotification);
        Result BleGapLescOobDataGet(ushort connHandle, BleGapLescP256Pk publicKeyOwn, out BleGapLescOobData oobData);
        Result BleGapLescOobDataSet(ushort connHandle, BleGapLescOobData oobDataOwn, BleGapLescOobData oobDataPeer);
        Result BleGapSecInfoReply(ushort connHandle, BleGapEncInfo endInfo, BleGapIrk idInfo, BleGapSignInfo signInfo);
        Result BleGapConnSecGet(ushort connHandle, out BleGapConnSec connectionSecurity);
        /// <summary>
        /// Constants.BLE_GAP_RSSI_THRESHOLD_INVALID (0xFF) is the threshold value meaning no
        /// threshold is configured.
        /// </summary>
        Result BleGapRssiStart(ushort connHandle, byte threshold, byte skipCount);
        Result BleGapRssiStop(ushort connHandle);

        // GAP Central Role.
        Result BleGapScanStart(BleGapScanParams scanParams);
        Result BleGapScanStop();
        /// <summary>
        /// As with advertising, one overload omits connCfgTag and the next takes it explicitly.
        /// </summary>
        Result BleGapConnect(BleGapAddress peerAddress, BleGapScanParams scanParams, BleGapConnParams connectionParams);
        Result BleGapConnect(BleGapAddress peerAddress, BleGapScanParams scanParams, BleGapConnParams connectionParams, byte connCfgTag);
        Result BleGapConnectCancel();

        // GAP Central & Peripheral Role.
        Result BleGapPhyUpdate(ushort connectionHandle, BleGapPhys phys);
        /// <summary>
        /// dataLengthLimitiation defaults to null, so callers may leave it out;
        /// Constants.BLE_GAP_DATA_LENGTH_AUTO (0) means a packet length equal to the data length.
        /// </summary>
        Result BleGapDataLengthUpdate(ushort connectionHandle, BleGapDataLengthParams dataLengthParams, BleGapDataLengthLimitation dataLengthLimitiation = null);
        /// <summary>
        /// rssi is signed, so readings below zero fit.
        /// </summary>
        Result BleGapRssiGet(ushort connectionHandle, out sbyte rssi);

        // GATT Server APIs.
        Result BleGattsServiceAdd(BleGattsServiceType type, BleUuid uuid, out ushort handle);
        Result BleGattsIncludeAdd(ushort serviceHandle, ushort includeServiceHandle, out ushort handle);
        Result BleGattsCharacteristicAdd(ushort serviceHandle, BleGattsCharMd charMd, BleGattsAttr attrCharValue, out BleGattsCharHandles handles);
        Result BleGattsDescriptorAdd(ushort characteristicHandle, BleGattsAttr attribute, out ushort handle);
        /// <summary>
        /// Two overloads: one takes a whole BleGattsValue, the other an offset and raw bytes.
        /// </summary>
        Result BleGattsValueSet(ushort connectionHandle, ushort attributeHandle, BleGattsValue value);
        Result BleGattsValueSet(ushort connectionHandle, ushort attributeHandle, ushort offset, byte[] value);
        /// <summary>
        /// The BleGattsValue overload uses ref, so the caller passes an instance in; the next
        /// overload takes offset and length and returns the bytes through out.
        /// </summary>
        Result BleGattsValueGet(ushort connectionHandle, ushort attributeHandle, ref BleGattsValue value);
        Result BleGattsValueGet(ushort connectionHandle, ushort attributeHandle, ushort offset, ushort length, out byte[] value);
        Result BleGattsHvx(ushort connectionHandle, BleGattsHvxParams hvxParams);
        Result BleGattsServiceChanged(ushort connectionHandle, ushort startHandle, ushort endHandle);
        Result BleGattsRwAuthorizeReply(ushort connectionHandle, BleGattsRwAuthorizeReplyParams replyParams);
        Result BleGattsSysAttrSet(ushort connectionHandle, byte[] sysAttrData, BleGattsSysAttrFlags flags);
        /// <summary>
        /// Argument order differs from BleGattsSysAttrSet: flags come first here and the data comes
        /// back last.
        /// </summary>
        Result BleGattsSysAttrGet(ushort connectionHandle, BleGattsSysAttrFlags flags, out byte[] sysAttrData);
        Result BleGattsInitialUserHandleGet(out ushort handle);
        Result BleGattsAttrGet(ushort handle, out BleUuid uuid, out BleGattsAttrMd md);
        /// <summary>
        /// MTU values are in bytes; Constants gives BLE_GATT_ATT_MTU_DEFAULT as 23.
        /// </summary>
        Result BleGattsExchangeMtuReply(ushort connectionHandle, ushort serverRxMtu);

        // GATT Client APIs.
        Result BleGattcPrimaryServicesDiscover(ushort connectionHandle, ushort startHandle, BleUuid serviceUuid);
        Result BleGattcRelationshipsDiscover(ushort connectionHandle, BleGattcHandleRange handleRange);
        Result BleGattcCharacteristicsDiscover(ushort connectionHandle, BleGattcHandleRange handleRange);
        Result BleGattcDescriptorsDiscover(ushort connectionHandle, BleGattcHandleRange handleRange);
        Result BleGattcCharValueByUuidRead(ushort connectionHandle, BleUuid uuid, BleGattcHandleRange handleRange);
        Result BleGattcRead(ushort connectionHandle, ushort attributeHandle, ushort offset);
        /// <summary>
        /// handles is any enumerable of attribute handles; Constants.BLE_GATT_HANDLE_INVALID is 0.
        /// </summary>
        Result BleGattcCharValuesRead(ushort connectionHandle, IEnumerable<ushort> handles);
        Result BleGattcWrite(ushort connectionHandle, BleGattcWriteParams writeParams);
        Result BleGattcWrite(ushort connectionHandle, ushort attributeHandle, ushort offset, byte[] data);
        Result BleGattcHvConfirm(ushort connectionHandle, ushort handle);
        Result BleGattcAttrInfoDiscover(ushort connectionHandle, BleGattcHandleRange handleRange);
        /// <summary>
        /// clientRxMtu is in bytes, with 23 as the default ATT MTU in Constants.
        /// </summary>
        Result BleGattcExchangeMtuRequest(ushort connectionHandle, ushort clientRxMtu);

        // L2CAP
        Result BleL2capChSetup(ushort connectionHandle, ref ushort localCid, BleL2capChSetupParams parameter);
        /// <summary>
        /// Unlike setup, localCid is passed by value here; Constants.BLE_L2CAP_CID_INVALID (0)
        /// marks an invalid channel.
        /// </summary>
        Result BleL2capChRelease(ushort connectionHandle, ushort localCid);
        Result BleL2capChTx(ushort connectionHandle, ushort localCid, byte[] data);
        Result BleL2capChRx(ushort connectionHandle, ushort localCid);
    }
}
