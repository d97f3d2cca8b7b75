namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Why a connection to a peripheral ended.
    /// </summary>
    public enum DisconnectReason
    {
        RemoteUserTerminatedConnection,
        LocalHostTerminatedConnection,
        ConnectionTimeout,
        UnacceptableConnectionParameters,
        LLResponseTimeout,
        MICFailure,
        ConnectionFailedToBeEstablished,
        BluetoothDisabled,
        Unknown
    }
}
