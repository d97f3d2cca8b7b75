/*
 * Gives each operation outcome in the library one int code, and ITask.Run returns one of them.
 * Library-level results take implicit values 0 to 18 in declaration order. Most SMP pairing errors
 * sit in 0x301–0x30E and ATT errors in 0x401–0x4FF, so the high byte tells the two blocks apart
 * and the low byte numbers the error within its block. Pending lies above both blocks, and the
 * long tail of spellings reuses those values rather than adding new ones.
 */
namespace Talralor.BleLibrary
{
    /// <summary>
    /// Not [Flags], so codes are compared for equality and never combined. default(BleResult) is 0,
    /// which is Success, so an unset field or a zeroed value reads as success.
    /// </summary>
    public enum BleResult
    {
        // Generic errors
        Success,
        /// <summary>
        /// Timeout is 1 and each member below adds one, up to BluetoothDisabled at 16; inserting a
        /// member anywhere in this run renumbers every later implicit value and every alias built
        /// on it.
        /// </summary>
        Timeout,
        NotConnected,
        NotConnectable,
        UnableToConnect,
        ConnectionLost,
        ConnectionAlreadyEstablished,
        NotSupported,
        AuthenticationFailure, // Bond/Encryption mismatch
        AuthenticationKeyMissing,
        NoResponse,
        ConnectionTimeout,
        ConnectionLimitExceeded,
        Failure,
        /// <summary>
        /// Exception is 14 and distinct from Failure (13); InternalException is its only alias.
        /// ITask.Run pairs its BleResult with an out Exception.
        /// </summary>
        Exception,
        Canceled,
        BluetoothDisabled,
        // Results the extension layer (Extention) and the DFU layer (009) name that no code above
        // stands for; appended so the values above stay as they are.
        Unknown,
        /// <summary>
        /// DisconnectedToBootloader is 18, the last implicit value; the next member jumps to an
        /// explicit 769, so 19 to 768 have no name.
        /// </summary>
        DisconnectedToBootloader,

        // SMP error codes
        // https://developer.android.com/reference/android/bluetooth/BluetoothGatt#GATT_FAILURE
        // https://developer.apple.com/documentation/corebluetooth/cberror.peerremoteerror
        // https://github.com/NordicSemiconductor/Android-nRF-Toolbox/blob/master/toolbox/src/main/java/no/nordicsemi/android/nrftoolbox/bpm/StatusCodes.java
        // https://github.com/adafruit/Adafruit_BluefruitLE_Nordic/blob/master/nrf52.pio/lib/s132_nrf52_5.0.0_API/include/ble_err.h
        SmpErrorPasskeyEntryFailed = 769, //0x301
        SmpErrorOobNotAvailable = 770, //0x302
        SmpErrorAuthenticationRequirements = 771, //0x303
        SmpErrorConfirmValueFailed = 772, //0x304
        SmpErrorPairingNotSupported = 773, //0x305
        SmpErrorEncryptionKeySize = 774, //0x306
        SmpErrorCommandNotSupported = 775, //0x307
        SmpErrorUnspecifiedReason = 776, //0x308
        SmpErrorRepeatedAttempts = 777, //0x309
        SmpErrorInvalidParameters = 778, //0x30A
        SmpErrorDHKeyCheckFailed = 779, //0x30B
        /// <summary>
        /// This value, 1548, lies outside the 0x3xx block, so no member holds 780 (0x30C), and a
        /// range test over 769–782 does not include it.
        /// </summary>
        SmpErrorNumericComparisonFailed = 1548, //0x60C Not official
        SmpErrorPairingInProgress = 781, //0x30D
        SmpErrorCrossTransportKeyDerivationGenerationNotAllowed = 782, //0x30E

        // ATT error codes
        // https://developer.android.com/reference/android/bluetooth/BluetoothGatt#GATT_FAILURE
        // https://developer.apple.com/documentation/corebluetooth/cberror.peerremoteerror
        // https://github.com/adafruit/Adafruit_BluefruitLE_Nordic/blob/master/nrf52.pio/lib/s132_nrf52_5.0.0_API/include/ble_err.h
        AttErrorInvalidHandle = 1025, //0x401
        AttErrorReadNotPermitted = 1026, //0x402
        AttErrorWriteNotPermitted = 1027, //0x403
        AttErrorInvalidPdu = 1028, //0x404
        AttErrorInsufficientAuthentication = 1029, //0x405
        AttErrorRequestNotSupported = 1030, //0x406
        AttErrorInvalidOffset = 1031, //0x407
        AttErrorInsufficientAuthorization = 1032, //0x408
        AttErrorPrepareQueueFull = 1033, //0x409
        AttErrorAttributeNotFound = 1034, //0x40A
        AttErrorAttributeNotLong = 1035, //0x40B
        AttErrorInsufficientEncryptionKeySize = 1036, //0x40C
        AttErrorInvalidAttributeValueLength = 1037, //0x40D
        AttErrorUnlikelyError = 1038, //0x40E
        AttErrorInsufficientEncryption = 1039, //0x40F
        AttErrorUnsupportedGroupType = 1040, //0x410
        AttErrorInsufficientResources = 1041, //0x411
        /// <summary>
        /// Reserved ranges are marked only by their Begin and End values. A raw code in between,
        /// such as 1100 (0x44C), still casts to BleResult, but Enum.IsDefined returns false and
        /// ToString prints the number.
        /// </summary>
        AttErrorRfuRange1Begin = 1042, //0x412
        AttErrorRfuRange1End = 1151, //0x47F
        /// <summary>
        /// Thirty-two application error names cover 0x480–0x49F, with ApplicationErrorN equal to
        /// 0x480 + N − 1: Error10 is 0x480 + 9 = 0x489 = 1161.
        /// </summary>
        AttErrorApplicationError01 = 1152, //0x480
        AttErrorApplicationError02 = 1153, //0x481
        AttErrorApplicationError03 = 1154, //0x482
        AttErrorApplicationError04 = 1155, //0x483
        AttErrorApplicationError05 = 1156, //0x484
        AttErrorApplicationError06 = 1157, //0x485
        AttErrorApplicationError07 = 1158, //0x486
        AttErrorApplicationError08 = 1159, //0x487
        AttErrorApplicationError09 = 1160, //0x488
        AttErrorApplicationError10 = 1161, //0x489
        AttErrorApplicationError11 = 1162, //0x48A
        AttErrorApplicationError12 = 1163, //0x48B
        AttErrorApplicationError13 = 1164, //0x48C
        AttErrorApplicationError14 = 1165, //0x48D
        AttErrorApplicationError15 = 1166, //0x48E
        AttErrorApplicationError16 = 1167, //0x48F
        AttErrorApplicationError17 = 1168, //0x490
        AttErrorApplicationError18 = 1169, //0x491
        AttErrorApplicationError19 = 1170, //0x492
        AttErrorApplicationError20 = 1171, //0x493
        AttErrorApplicationError21 = 1172, //0x494
        AttErrorApplicationError22 = 1173, //0x495
        AttErrorApplicationError23 = 1174, //0x496
        AttErrorApplicationError24 = 1175, //0x497
        AttErrorApplicationError25 = 1176, //0x498
        AttErrorApplicationError26 = 1177, //0x499
        AttErrorApplicationError27 = 1178, //0x49A
        AttErrorApplicationError28 = 1179, //0x49B
        AttErrorApplicationError29 = 1180, //0x49C
        AttErrorApplicationError30 = 1181, //0x49D
        AttErrorApplicationError31 = 1182, //0x49E
        AttErrorApplicationError32 = 1183, //0x49F
        AttErrorRfuRange2Begin = 1184, //0x4A0
        AttErrorRfuRange2End = 1247, //0x4DF
        AttErrorRfuRange3Begin = 1248, //0x4E0
        AttErrorRfuRange3End = 1275, //0x4FB
        /// <summary>
        /// These four close the ATT block, so every value from 0x401 to 0x4FF is either a named
        /// member or lies inside a named range.
        /// </summary>
        AttErrorCpsWriteRequestRejected = 1276, //0x4FC
        AttErrorCpsClientCharacteristicConfiguration = 1277, //0x4FD
        AttErrorCpsProcedureAlreadyInProgress = 1278, //0x4FE
        AttErrorCpsOutOfRange = 1279, //0x4FF

        // Not official
        Pending = 1800 + 504, // 2304 (0x900)

        // Alternative names for SMP errors (General naming same as in the Bluetooth specifications)
        PasskeyEntryFailed = SmpErrorPasskeyEntryFailed,
        PairingNotSupported = SmpErrorPairingNotSupported,

        // Alternative name for ATT errors (General naming defined by iOS)
        AttributeNotFound = AttErrorAttributeNotFound,
        InsufficientEncryption = AttErrorInsufficientEncryption,
        InsufficientAuthentication = AttErrorInsufficientAuthentication,
        InsufficientAuthorization = AttErrorInsufficientAuthorization,

        // Spellings of the same results used by other versions of the code
        Ok = Success,
        OK = Success,
        SUCCESS = Success,
        Succeeded = Success,
        BleSuccess = Success,
        BLE_RESULT_OK = Success,
        OperationCompleted = Success,
        None = Success,
        OperationTimeout = Timeout,
        TimeoutError = Timeout,
        /// <summary>
        /// Disconnected and its spellings equal NotConnected (2), while LostConnection and the
        /// names after it equal ConnectionLost (5); the two stay separate values.
        /// </summary>
        Disconnected = NotConnected,
        DISCONNECTED = NotConnected,
        NOT_CONNECTED = NotConnected,
        BLE_RESULT_NOT_CONNECTED = NotConnected,
        DeviceNotConnected = NotConnected,
        PeripheralNotConnected = NotConnected,
        Failure_NotConnected = NotConnected,
        CONNECTION_DOES_NOT_EXIST = NotConnected,
        BleConnectionNotFound = NotConnected,
        ConnectFailed = UnableToConnect,
        ConnectionFailed = UnableToConnect,
        OperationFailConnection = UnableToConnect,
        LostConnection = ConnectionLost,
        CONNECTION_LOST = ConnectionLost,
        BleConnectionLost = ConnectionLost,
        BLE_RESULT_LINK_LOSS = ConnectionLost,
        LinkLost = ConnectionLost,
        PeerConnectionLost = ConnectionLost,
        ConnectionDisconnected = ConnectionLost,
        ConnectionTerminated = ConnectionLost,
        PeripheralDisconnected = ConnectionLost,
        PERIPHERAL_DISCONNECTED = ConnectionLost,
        ProfileDisconnected = ConnectionLost,
        OperationFailDisconnected = ConnectionLost,
        AlreadyConnected = ConnectionAlreadyEstablished,
        ALREADY_CONNECTED = ConnectionAlreadyEstablished,
        PeripheralBusy = ConnectionAlreadyEstablished,
        FeatureNotSupported = NotSupported,
        Unsupported = NotSupported,
        NOT_SUPPORTED = NotSupported,
        NotImplemented = NotSupported,
        KeyMissingFailure = AuthenticationKeyMissing,
        /// <summary>
        /// ConnectTimeout equals ConnectionTimeout (11), not Timeout (1), while OperationTimeout
        /// and TimeoutError above equal Timeout; a check against Timeout therefore misses it.
        /// </summary>
        ConnectTimeout = ConnectionTimeout,
        /// <summary>
        /// Failure (13) has the most aliases, from Failed to Failure_Gatt; comparing with Failure
        /// matches all of them, but not Exception (14) or Unknown (17).
        /// </summary>
        Failed = Failure,
        Fail = Failure,
        Error = Failure,
        BLE_RESULT_ERROR = Failure,
        GeneralError = Failure,
        InternalError = Failure,
        UnexpectedError = Failure,
        SYSTEM_ERROR = Failure,
        ServerError = Failure,
        REQUEST_FAILED = Failure,
        FAIL_ON_PERIPHERAL = Failure,
        BleFormatErrorOrFailure = Failure,
        GattError = Failure,
        Failure_Gatt = Failure,
        InternalException = Exception,
        Cancelled = Canceled,
        OperationCanceled = Canceled,
        RadioNotReady = BluetoothDisabled,
        BluetoothProblem = BluetoothDisabled,
        UnknownError = Unknown,
        Undefined = Unknown,
        /// <summary>
        /// PENDING differs from Pending only in case; C# names are case-sensitive, so both exist
        /// and compare equal, as OK and Ok do.
        /// </summary>
        PENDING = Pending,
        /// <summary>
        /// SmpStart and AttStart name the first value of each block, 769 and 1025, so AttStart,
        /// InvalidHandle and AttErrorInvalidHandle all compare equal.
        /// </summary>
        SmpStart = SmpErrorPasskeyEntryFailed,
        AttStart = AttErrorInvalidHandle,
        InvalidHandle = AttErrorInvalidHandle,
        ReadNotPermitted = AttErrorReadNotPermitted,
        AttReadNotPermitted = AttErrorReadNotPermitted,
        WriteNotPermitted = AttErrorWriteNotPermitted,
        AttWriteNotPermitted = AttErrorWriteNotPermitted,
        InvalidPdu = AttErrorInvalidPdu,
        AttInsufficientAuthentication = AttErrorInsufficientAuthentication,
        AttRequestNotSupported = AttErrorRequestNotSupported,
        InvalidOffset = AttErrorInvalidOffset,
        AttInvalidOffset = AttErrorInvalidOffset,
        AuthorizationFailure = AttErrorInsufficientAuthorization,
        PrepareQueueFull = AttErrorPrepareQueueFull,
        Att_AttributeNotFound = AttErrorAttributeNotFound,
        AttributeNotExistFailure = AttErrorAttributeNotFound,
        AttInvalidAttributeValueLength = AttErrorInvalidAttributeValueLength,
        Unlikely = AttErrorUnlikelyError,
        AttInsufficientEncryption = AttErrorInsufficientEncryption,
        LowEncryptionFailure = AttErrorInsufficientEncryption,
        UnsupportedGroupType = AttErrorUnsupportedGroupType,
        // Spellings of the BlueGiga back end (003)
        Aborted = Canceled,
        InvalidParameter = Failure,
        OutOfMemory = Failure,
        LinkLayerResponseTimeout = Timeout,
        ConnectionParameterUpdateRejected = Failure,
        CentralConnectionUpdateResponseMissing = NoResponse,
        // Spellings of the BriraVo back end (008)
        AttributeInvalid = AttErrorAttributeNotLong,
        Invalid = AttErrorInvalidAttributeValueLength,
        AttributeTooLong = AttErrorInsufficientResources,
        InvalidOperation = Failure,
        ProtocolError = Failure,
        InvalidState = NotConnected,
        // Spellings of the Android back end (002)
        IllegalBluetoothStack = Failure,
        /// <summary>
        /// UnknownDevice equals UnableToConnect (4), not Unknown (17).
        /// </summary>
        UnknownDevice = UnableToConnect,
        // Spellings of the Nordic back end (031)
        CharacteristicNotify = NotSupported,
        DeviceBusyException = ConnectionAlreadyEstablished,
        TaskAborted = Canceled
    }
}
