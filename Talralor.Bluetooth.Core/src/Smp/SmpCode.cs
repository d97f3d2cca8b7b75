/*
 * Names security manager command codes. They count up by one from 0x01, so
 * PairingKeypressNotification is 0x0E.
 */
namespace Talralor.Bluetooth.Core.Smp
{
	public enum SmpCode
	{
		PairingRequest = 0x01,
		PairingResponse,
		PairingConfirm,
		PairingRandom,
		PairingFailed,
		EncryptionInformation,
		MasterIdentification,
		IdentityInformation,
		IdentityAddressInformation,
		SigningInformation,
		SecurityRequest,
		PairingPublicKey,
		PairingDHKeyCheck,
		PairingKeypressNotification
	}
}
