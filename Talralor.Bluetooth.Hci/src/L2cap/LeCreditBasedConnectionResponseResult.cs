namespace Talralor.Bluetooth.Hci.L2cap
{
  /// <summary>
  /// Bluetooth v5.2 | Vol 2, Part E, page 1476
  /// <para>Represent the result field of the LE connection based reponse.</para>
  /// </summary>
  public enum LeCreditBasedConnectionResponseResult
  {
    /// <summary>
    /// Connection successful.
    /// </summary>
    ConnectionSuccessful = 0x0000,

    /// <summary>
    /// Connection refused - LE_PSM not supported.
    /// </summary>
    ConnectionRefusedLePsmNotSupported = 0x0002,

    /// <summary>
    /// Connection refused - no resources available.
    /// </summary>
    ConnectionRefusedNoResourcesAvailable = 0x0004,

    /// <summary>
    /// Connection refused - insufficient authentication.
    /// </summary>
    ConnectionRefusedInsufficientAuthentication = 0x0005,

    /// <summary>
    /// Connection refused - insufficient authorization.
    /// </summary>
    ConnectionRefusedInsufficientAuthorization = 0x0006,
    /// <summary>
    /// Connection refused - insufficient encryption key size.
    /// </summary>
    ConnectionRefusedInsufficientEncryptionKeySize = 0x0007,

    /// <summary>
    /// Connection refused - insufficient encryption.
    /// </summary>
    ConnectionRefusedInsufficientEncryption = 0x0008,

    /// <summary>
    /// Connection refused - Invalid Source CID.
    /// </summary>
    ConnectionRefusedInvalidSourceCid = 0x0009,
    /// <summary>
    /// Connection refused - source CID already allocated.
    /// </summary>
    ConnectionRefusedSourceCidAlreadyAllocated = 0x000A,
    /// <summary>
    /// Connection refused - unacceptable parameters.
    /// </summary>
    ConnectionRefusedUnacceptableParameters = 0x000B
  }
}
