namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    /// Result codes sent to the peer in reply to a credit-based connection request. They are
    /// written as the wire values, so the numbers must stay as they are. Codes 0x0001 and 0x0003
    /// have no member here.
    /// </summary>
    public enum LeCreditBasedConnectionResponseResult
    {
        /// <summary>
        /// Connection successful
        /// </summary>
        Successful = 0x0000,

        /// <summary>
        /// Connection refused - LE_PSM not supported
        /// </summary>
        RefusedLePsmNotSupported = 0x0002,

        /// <summary>
        /// Connection refused - no resources available
        /// </summary>
        RefusedNoResourcesAvailable = 0x0004,

        /// <summary>
        /// Connection refused - insufficient authentication
        /// </summary>
        RefusedInsufficientAuthentication = 0x0005,

        /// <summary>
        /// Connection refused - insufficient authorization
        /// </summary>
        RefusedInsufficientAuthorization = 0x0006,

        /// <summary>
        /// Connection refused - insufficient encryption key size
        /// </summary>
        RefusedInsufficientEncryptionKeySize = 0x0007,

        /// <summary>
        /// Connection refused - insufficient encryption
        /// </summary>
        RefusedInsufficientEncryption = 0x0008,

        /// <summary>
        /// Connection refused - invalid Source CID
        /// </summary>
        RefusedInvalidSourceCid = 0x0009,

        /// <summary>
        /// Connection refused - Source CID already allocated
        /// </summary>
        RefusedSourceCidAlreadyAllocated = 0x000A,

        /// <summary>
        /// Connection refused - unacceptable parameters
        /// </summary>
        RefusedUnacceptableParameters = 0x000B
    }
}
