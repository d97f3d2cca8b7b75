/*
 * Reasons a firmware update can fail, with None first. No member has an explicit value, so each
 * one is numbered from 0 in declaration order. Inserting or reordering entries therefore shifts
 * the number of every later member, along with any integer stored or compared against them.
 */
namespace Talralor.BleLibrary.Service.DFU
{
    public enum DfuFailure
    {
        None,

        UnableToConnect,
        UnableToDisconnect,
        ServiceDiscoveryFailed,
        NoCompatibleServiceFound,
        CharacteristicNotFound,
        CharacteristicNotificationFailure,
        ReadFailed,
        WriteFailed,
        Exception,
        MissingAcknowledged,

        InvalidResponse,
        InvalidParameter,
        InvalidState,
        NotSupported,
        DataSizeExceedsLimit,
        CrcError,
        OperationFailed,
        UnknownError,
        Disconnected,
        InvalidObject,
        InsufficentResources,
        OperationNotPermited,
        InvalidInitCommand,

        Cancelled,

        FirmwareVersionFailure,
        HardwareVersionFailure,
        SoftdeviceVersionFailure,

        //SIGNED
        SignatureMissing,
        WrongHashType,
        HashFailed,
        WrongSignatureType,
        VerificationFailed,

        InsufficentSpace,
        UnableToEnterBootloader
    }
}
