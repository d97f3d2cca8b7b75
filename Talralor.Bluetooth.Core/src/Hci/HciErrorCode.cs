/*
 * Names the one-byte status and reason codes a Bluetooth controller reports over HCI, so a status
 * byte read from an event can be cast to a typed value and compared by name. Every value from 0x00
 * through 0x44 has a member, so only bytes above 0x44 cast to a value with no name. The last few
 * members are second names for codes listed above them.
 */
namespace Talralor.Bluetooth.Core.Hci
{
	/// <summary>
	/// No underlying type is given, so the enum is int-backed. A status byte widens into it without
	/// loss, and casting a member back to byte is exact.
	/// </summary>
	public enum HciErrorCode
	{
		/// <summary>
		/// Zero is Success, which is also the value of default(HciErrorCode) and of any field of
		/// this type that has not been set.
		/// </summary>
		Success = 0x00,
		UnknownHciCommand = 0x01,
		UnknownConnectionIdentifier = 0x02,
		HardwareFailure = 0x03,
		PageTimeout = 0x04,
		AuthenticationFailure = 0x05,
		PinOrKeyMissing = 0x06,
		MemoryCapacityExceeded = 0x07,
		ConnectionTimeout = 0x08,
		ConnectionLimitExceeded = 0x09,
		SynchronousConnectionLimitToADeviceExceeded = 0x0a,
		ConnectionAlreadyExists = 0x0b,
		CommandDisallowed = 0x0c,
		ConnectionRejectedDueToLimitedResources = 0x0d,
		ConnectionRejectedDueToSecurityReasons = 0x0e,
		ConnectionRejectedDueToUnacceptableAddress = 0x0f,
		ConnectionAcceptTimeoutExceeded = 0x10,
		UnsupportedFeatureOrParameterValue = 0x11,
		InvalidHciCommandParameters = 0x12,
		RemoteUserTerminatedConnection = 0x13,
		RemoteDeviceTerminatedConnectionDueToLowResources = 0x14,
		RemoteDeviceTerminatedConnectionDueToPowerOff = 0x15,
		ConnectionTerminatedByLocalHost = 0x16,
		RepeatedAttempts = 0x17,
		PairingNotAllowed = 0x18,
		UnknownLMPPDU = 0x19,
		UnsupportedRemoteFeatureUnsupportedLMPFeature = 0x1a,
		SCOOffsetRejected = 0x1b,
		SCOIntervalRejected = 0x1c,
		SCOAirModeRejected = 0x1d,
		InvalidLMPParametersInvalidLLParameters = 0x1e,
		UnspecifiedError = 0x1f,
		UnsupportedLMPParameterValueUnsupportedLLParameterValue = 0x20,
		RoleChangeNotAllowed = 0x21,
		LMPResponseTimeoutLLResponseTimeout = 0x22,
		LMPErrorTransactionCollisionLLProcedureCollision = 0x23,
		LMPPDUNotAllowed = 0x24,
		EncryptionModeNotAcceptable = 0x25,
		LinkKeyCannotBeChanged = 0x26,
		RequestedQosNotSupported = 0x27,
		InstantPassed = 0x28,
		PairingWithUnitKeyNotSupported = 0x29,
		DifferentTransactionCollision = 0x2a,
		/// <summary>
		/// Reserved entries keep their slots, so each later code keeps its number and these bytes
		/// still cast to a named member.
		/// </summary>
		ReservedForFutureUse1 = 0x2b,
		QosUnacceptableParameter = 0x2c,
		QosRejected = 0x2d,
		ChannelClassificationNotSupported = 0x2e,
		InsufficientSecurity = 0x2f,
		ParameterOutOfMandatoryRange = 0x30,
		ReservedForFutureUse2 = 0x31,
		RoleSwitchPending = 0x32,
		ReservedForFutureUse3 = 0x33,
		ReservedSlotViolation = 0x34,
		RoleSwitchFailed = 0x35,
		ExtendedInquiryResponseTooLarge = 0x36,
		SecureSimplePairingNotSupportedByHost = 0x37,
		HostBusyPairing = 0x38,
		ConnectionRejectedDueToNoSuitableChannelFound = 0x39,
		ControllerBusy = 0x3a,
		UnacceptableConnectionParameters = 0x3b,
		AdvertisingTimeout = 0x3c,
		ConnectionTerminatedDueToMICFailure = 0x3d,
		ConnectionFailedToBeEstablished = 0x3e,
		MACConnectionFailed = 0x3f,
		CoarseClockAdjustmentRejectedButWillTryToAdjustUsingClockDragging = 0x40,
		Type0SubmapNotDefined = 0x41,
		UnknownAdvertisingIdentifier = 0x42,
		LimitReached = 0x43,
		OperationCancelledbyHost = 0x44,
		// Other spellings callers use for the same codes.
		LocalHostTerminatedConnection = ConnectionTerminatedByLocalHost,
		UnsupportedRemoteFeature = UnsupportedRemoteFeatureUnsupportedLMPFeature,
		LlResponseTimeout = LMPResponseTimeoutLLResponseTimeout,
		ConnectionTerminatedDueToMicFailure = ConnectionTerminatedDueToMICFailure
	}
}
