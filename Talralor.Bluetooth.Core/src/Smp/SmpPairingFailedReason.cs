/*
 * Names the reason byte carried with a pairing failure, from 0x01 through 0x0E.
 */
namespace Talralor.Bluetooth.Core.Smp
{
	public enum SmpPairingFailedReason
	{
		PasskeyEntryFailed = 0x01,
		OobNotAvailable = 0x02,
		AuthenticationRequirements = 0x03,
		ConfirmValueFailed = 0x04,
		PairingNotSupported = 0x05,
		EncryptionKeySize = 0x06,
		CommandNotSupported = 0x07,
		UnspecifiedReason = 0x08,
		RepeatedAttempts = 0x09,
		InvalidParameters = 0x0a,
		DHKeyCheckFailed = 0x0b,
		NumericComparisonFailed = 0x0c,
		PairingInProgress = 0x0d,
		CrossTransportKeyDerivationGenerationNotAllowed = 0x0e,
		// Other spellings callers use for the same codes.
		DhKeyCheckFailed = DHKeyCheckFailed,
		BrEdrPairingInProgress = PairingInProgress
	}
}
