/*
 * Declares seven security manager response delegates, each taking the sender and a typed response.
 * Bind by parameter type: EncryptStartResponseHandler takes a PasskeyResponse,
 * SetBondableModeResponseHandler a PairingStartResponse, DeleteBondingResponseHandler a
 * BondedDevicesResponse and SetParametersResponseHandler a BondClearResponse.
 */
using Talralor.BleLibrary;
using Talralor.BleLibrary.BlueGiga;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.SM;

namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.SM {
	internal delegate void EncryptStartResponseHandler(object sender, PasskeyResponse e);
	internal delegate void SetBondableModeResponseHandler(object sender, PairingStartResponse e);
	internal delegate void DeleteBondingResponseHandler(object sender, BondedDevicesResponse e);
	internal delegate void SetParametersResponseHandler(object sender, BondClearResponse e);
	internal delegate void SmResponseHandler5(object sender, EncryptionKeyResponse e);
	internal delegate void SmResponseHandler6(object sender, SecurityResetResponse e);
	internal delegate void SmResponseHandler7(object sender, LocalKeysResponse e);
}
