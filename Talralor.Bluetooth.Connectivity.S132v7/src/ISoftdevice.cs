/*
 * Declares the calls that a driver for the device offers over an ITransport. Every operation
 * returns a Result status code and passes data back only through out or ref parameters. Handles
 * flow between calls: the service handle from BleGattsServiceAdd feeds BleGattsIncludeAdd and
 * BleGattsCharacteristicAdd, and the advertising handle set by BleGapAdvSetConfigure feeds
 * BleGapAdvStart and BleGapAdvStop. The GATT client calls have no out parameters, so the only path
 * the interface offers for their data is EventReceived. Implementers must also be disposable.
 */
using System;
using System.Collections.Generic;
using Talralor.Bluetooth.Connectivity.S132v7.Gap;
using Talralor.Bluetooth.Connectivity.S132v7.Gatts;
using Talralor.Bluetooth.Connectivity.S132v7.Gattc;
using Talralor.Bluetooth.Connectivity.Transport;
using Talralor.Bluetooth.Core.Hci;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Connectivity.S132v7
{
    /// <summary>
    ///     Basic SoftDevice interface
    /// </summary>
    public interface ISoftdevice : IDisposable
    {
        /// <summary>
        /// Gets the <see cref="ITransport"/> used.
        /// </summary>
        /// <value>
        /// The transport.
        /// </value>
        ITransport Transport { get; }

        /// <summary>
        /// Gets or sets the response timeout in milliseconds.
        /// </summary>
        /// <value>
        /// The response timeout.
        /// </value>
        int ResponseTimeout { get; set; }

        /// <summary>
        /// Gets or sets the event dispatch duration limit.
        /// </summary>
        /// <value>
        /// The event dispatch duration limit.
        /// </value>
        int EventDispatchDurationLimit { get; set; }

        /// <summary>
        /// Gets the log interface used.
        /// </summary>
        /// <value>
        /// The log interface.
        /// </value>
        ILog Log { get; }

        /// <summary>
        /// Occurs when a BLE event is received.
        /// </summary>
        event EventHandler<BleEventReceivedEventArgs> EventReceived;

        /* SOC - SVC */

        Result EcbBlockEncrypt(byte[] key, byte[] clearText, out byte[] cipherText);

        /* SOC - BLE */

        Result TempGet(out int temperature);

        Result BleEnable();

        Result BleCfgSet(BleCfgId id, BleCfg configuration);

        Result BleUuidVsAdd(byte[] uuid, out byte uuidType);

        /* SOC - BLE GAP */

        Result BleGapAddrSet(BleGapAddress address);

        Result BleGapAddrGet(out BleGapAddress address);

        Result BleGapWhitelistSet(IEnumerable<BleGapAddress> list);

        Result BleGapDeviceIdentitiesSet(IEnumerable<BleGapIdKey> list);

        Result BleGapPrivacySet(BleGapPrivacyParams privacyParams);

        /// <summary>
        /// advHandle is ref, so the caller passes a handle in and the implementation may write a
        /// different one back; keep the returned value for BleGapAdvStart and BleGapAdvStop.
        /// Constants.BLE_GAP_ADV_SET_HANDLE_NOT_SET (255) has the same byte type.
        /// </summary>
        Result BleGapAdvSetConfigure(ref byte advHandle, BleGapAdvData advData, BleGapAdvParams advParams);

        /// <summary>
        /// connCfgTag is a byte, like Constants.BLE_CONN_CFG_TAG_DEFAULT (0), and the four-argument
        /// BleGapConnect takes the same tag type.
        /// </summary>
        Result BleGapAdvStart(byte advHandle, byte connCfgTag);

        Result BleGapAdvStop(byte advHandle);

        Result BleGapConnParamUpdate(ushort connHandle, BleGapConnParams connParams);

        /// <summary>
        /// The disconnect reason is given as an HciErrorCode from the core HCI namespace, not as a
        /// Result.
        /// </summary>
        Result BleGapDisconnect(ushort connHandle, HciErrorCode statusCode);

        /// <summary>
        /// power is signed (sbyte), so levels below zero can be passed, and handle is a ushort
        /// whichever role is chosen.
        /// </summary>
        Result BleGapTxPowerSet(BleGapTxPowerRoles role, ushort handle, sbyte power);

        /* SOC - BLE GAP - Common sense */

        Result BleGapAppearanceSet(BleAppearance appearance);

        Result BleGapAppearanceGet(out BleAppearance appearance);

        Result BleGapPpcpSet(BleGapConnParams connParams);

        Result BleGapPpcpGet(out BleGapConnParams connParams);

        Result BleGapDeviceNameSet(BleGapConnSecMode writePermission, string name);

        Result BleGapDeviceNameGet(out string name);

        /* SOC - BLE - GAP - Security */

        Result BleGapAuthenticate(ushort connHandle, BleGapSecParams secParams);

        Result BleGapSecParamsReply(ushort connHandle, BleGapSecStatus securityStatus,
            BleGapSecParams securityParameter, BleGapSecKeyset securityKeyset);

        Result BleGapAuthKeyReply(ushort connHandle, BleGapAuthKeyType keyType, byte[] key);

        Result BleGapEncrypt(ushort connHandle, BleGapMasterId masterId, BleGapEncInfo encInfo);

        Result BleGapLescDhKeyReply(ushort connHandle, BleGapLescDhKey dhKey);

        Result BleGapKeypressNotify(ushort connHandle, BleGapKeypressNotificationType keypressNotification);

        /// <summary>
        /// publicKeyOwn goes in and oobData comes out; BleGapLescOobDataSet then takes an own and a
        /// peer BleGapLescOobData for a connection.
        /// </summary>
        Result BleGapLescOobDataGet(ushort connHandle, BleGapLescP256Pk publicKeyOwn, out BleGapLescOobData oobData);

        Result BleGapLescOobDataSet(ushort connHandle, BleGapLescOobData oobDataOwn, BleGapLescOobData oobDataPeer);

        Result BleGapSecInfoReply(ushort connHandle, BleGapEncInfo endInfo, BleGapIrk idInfo, BleGapSignInfo signInfo);

        Result BleGapConnSecGet(ushort connHandle, out BleGapConnSec connectionSecurity);

        /* SOC - BLE - GAP - Other */

        Result BleGapRssiStart(ushort connHandle, byte threshold, byte skipCount);

        Result BleGapRssiStop(ushort connHandle);

        Result BleGapRssiGet(ushort connectionHandle, out sbyte rssi, out byte chIndex);

        /* SOC - BLE - GAP - Scan and connect */

        Result BleGapScanStart(BleGapScanParams scanParams, BleData scanData);

        Result BleGapScanStop();

        /// <summary>
        /// The two overloads differ only by connCfgTag, and this three-argument form leaves the tag
        /// to the implementation.
        /// </summary>
        Result BleGapConnect(BleGapAddress peerAddress, BleGapScanParams scanParams,
            BleGapConnParams connectionParams);

        Result BleGapConnect(BleGapAddress peerAddress, BleGapScanParams scanParams,
            BleGapConnParams connectionParams, byte connCfgTag);

        Result BleGapConnectCancel();

        /* SOC - BLE - GAP - Physical layer */

        Result BleGapPhyUpdate(ushort connectionHandle, BleGapPhys phys);

        /* SOC - BLE - GAP - Data length update */

        Result BleGapDataLengthUpdate(ushort connectionHandle, BleGapDataLengthParams dataLengthParams,
            BleGapDataLengthLimitation dataLengthLimitiation = null);

        /* SOC - BLE - GATTS */

        /* SOC - BLE GATTS - Silent */

        Result BleGattsServiceAdd(BleGattsServiceType type, BleUuid uuid, out ushort handle);

        Result BleGattsIncludeAdd(ushort serviceHandle, ushort includeServiceHandle, out ushort handle);

        /// <summary>
        /// The created handles come back in a single BleGattsCharHandles, not as one ushort as in
        /// the service, include and descriptor adds.
        /// </summary>
        Result BleGattsCharacteristicAdd(ushort serviceHandle, BleGattsCharMd charMd, BleGattsAttr attrCharValue,
            out BleGattsCharHandles handles);

        Result BleGattsDescriptorAdd(ushort characteristicHandle, BleGattsAttr attribute, out ushort handle);

        /* SOC - BLE GATTS - Value */

        Result BleGattsValueSet(ushort connectionHandle, ushort attributeHandle, BleGattsValue value);

        /// <summary>
        /// Overload of the value-object form that takes the offset and raw bytes directly.
        /// </summary>
        Result BleGattsValueSet(ushort connectionHandle, ushort attributeHandle, ushort offset, byte[] value);

        /// <summary>
        /// value is ref, so the caller supplies a BleGattsValue that the implementation may read
        /// and replace; the other overload takes an offset and length and returns a new byte array
        /// through out.
        /// </summary>
        Result BleGattsValueGet(ushort connectionHandle, ushort attributeHandle, ref BleGattsValue value);

        Result BleGattsValueGet(ushort connectionHandle, ushort attributeHandle, ushort offset, ushort length,
            out byte[] value);

        Result BleGattsHvx(ushort connectionHandle, BleGattsHvxParams hvxParams);

        /* SOC - BLE - GATTS - Other */

        Result BleGattsServiceChanged(ushort connectionHandle, ushort startHandle, ushort endHandle);

        Result BleGattsRwAuthorizeReply(ushort connectionHandle, BleGattsRwAuthorizeReplyParams replyParams);

        /// <summary>
        /// Set and get mirror each other: set takes sysAttrData in, get returns it through out, and
        /// both take BleGattsSysAttrFlags.
        /// </summary>
        Result BleGattsSysAttrSet(ushort connectionHandle, byte[] sysAttrData, BleGattsSysAttrFlags flags);

        Result BleGattsSysAttrGet(ushort connectionHandle, BleGattsSysAttrFlags flags, out byte[] sysAttrData);

        Result BleGattsInitialUserHandleGet(out ushort handle);

        /// <summary>
        /// Looks up one handle and returns two outputs, its UUID and its BleGattsAttrMd.
        /// </summary>
        Result BleGattsAttrGet(ushort handle, out BleUuid uuid, out BleGattsAttrMd md);

        /// <summary>
        /// serverRxMtu here and clientRxMtu in BleGattcExchangeMtuRequest are ushort, the same type
        /// as Constants.BLE_GATT_ATT_MTU_DEFAULT (23).
        /// </summary>
        Result BleGattsExchangeMtuReply(ushort connectionHandle, ushort serverRxMtu);

        /* SOC - BLE - GATTC - Service and relationship discovery */

        Result BleGattcPrimaryServicesDiscover(ushort connectionHandle, ushort startHandle, BleUuid serviceUuid);

        /// <summary>
        /// Discovery calls take a BleGattcHandleRange and return only a Result; the interface hands
        /// discovered items back only through EventReceived, and BleEventId lists matching ids such
        /// as BLE_GATTC_EVT_REL_DISC_RSP.
        /// </summary>
        Result BleGattcRelationshipsDiscover(ushort connectionHandle, BleGattcHandleRange handleRange);

        /* SOC - BLE - GATTC - Characteristic and descriptor discovery */

        Result BleGattcCharacteristicsDiscover(ushort connectionHandle, BleGattcHandleRange handleRange);

        Result BleGattcDescriptorsDiscover(ushort connectionHandle, BleGattcHandleRange handleRange);

        Result BleGattcCharValueByUuidRead(ushort connectionHandle, BleUuid uuid,
            BleGattcHandleRange handleRange);

        /* SOC - BLE - GATTC - Read and write */

        Result BleGattcRead(ushort connectionHandle, ushort attributeHandle, ushort offset);

        /// <summary>
        /// The handles are given as any IEnumerable&lt;ushort&gt;, so one call can cover several
        /// attributes.
        /// </summary>
        Result BleGattcCharValuesRead(ushort connectionHandle, IEnumerable<ushort> handles);

        Result BleGattcWrite(ushort connectionHandle, BleGattcWriteParams writeParams);

        /// <summary>
        /// Shortcut overload that takes an attribute handle, offset and data in place of a
        /// BleGattcWriteParams.
        /// </summary>
        Result BleGattcWrite(ushort connectionHandle, ushort attributeHandle, ushort offset, byte[] data);

        /* SOC - BLE - GATTC - Handle value interaction */

        Result BleGattcHvConfirm(ushort connectionHandle, ushort handle);

        /* SOC - BLE - GATTC - Other */

        Result BleGattcAttrInfoDiscover(ushort connectionHandle, BleGattcHandleRange handleRange);

        Result BleGattcExchangeMtuRequest(ushort connectionHandle, ushort clientRxMtu);
    }
}
