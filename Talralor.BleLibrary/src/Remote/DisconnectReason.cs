/*
 * Lists why a connection ended. Nine base reasons take values 0–8 in declaration order, and all
 * later members are spellings mapped onto them.
 */
namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Only the first nine members carry distinct values, so a switch covers every case with them.
    /// A switch cannot list two aliases of one value, and ToString may print any name of a shared
    /// value.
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
        Unknown,

        // Spellings of the BlueGiga back end (003)
        TimedOut = ConnectionTimeout,
        ControlDisconnect = LocalHostTerminatedConnection,
        RemoteDeviceDisconnect = RemoteUserTerminatedConnection,
        ResponseTimeout = LLResponseTimeout,
        UnacceptableConnectionInterval = UnacceptableConnectionParameters,
        FailedToAuthenticate = MICFailure,
        FailedToEstablish = ConnectionFailedToBeEstablished,
        // Spellings of the BriraVo back end (008)
        LinkLossTimeout = ConnectionTimeout,
        RequestedByHost = LocalHostTerminatedConnection,
        RequestedByPeripheral = RemoteUserTerminatedConnection,
        LinkLayerResponseTimeout = LLResponseTimeout,
        ConnectionParametersRejected = UnacceptableConnectionParameters,
        Teardown = MICFailure,
        ConnectionFailed = ConnectionFailedToBeEstablished,
        // Spellings of the Android back end (002)
        UserRequest = LocalHostTerminatedConnection,
        ConnectionDrop = ConnectionTimeout,
        /// <summary>
        /// LocalModuleShutdown is the only alias of BluetoothDisabled (7); Unknown (8) has none.
        /// </summary>
        LocalModuleShutdown = BluetoothDisabled,
        // Spellings of the Nordic back end (031)
        Timeout = ConnectionTimeout,
        LocalHost = LocalHostTerminatedConnection,
        RemoteUser = RemoteUserTerminatedConnection,
        UnacceptableParameters = UnacceptableConnectionParameters,
        MichFailure = MICFailure
    }
}
