namespace Talralor.BleLibrary.Extention
{
  /// <summary>
  /// Enum describing the states a <see cref="IEnhancedPeripheral"/> can have.
  /// </summary>
  public enum PeripheralState
  {
    /// <summary>
    /// Indicates that the peripheral is idle.
    /// </summary>
    Idle,

    /// <summary>
    /// Indicates that the peripheral tries to establish the link.
    /// </summary>
    EstablishLink,

    /// <summary>
    /// Indicates that the peripheral tries to discover its services.
    /// </summary>
    DiscoveringServices,

    /// <summary>
    /// Indicates that the peripheral is initializing itself.
    /// </summary>
    Initialize,

    /// <summary>
    /// Indicates that the peripheral is ready to use.
    /// </summary>
    Ready,

    /// <summary>
    /// Indicates that the peripheral tries to tear the link down.
    /// </summary>
    TearDownLink,

    /// <summary>
    /// Indicates that the peripheral handles a custom update.
    /// </summary>
    Update,

    // Spellings of the same states used by other versions of the code
    ConnectBusyConnecting = EstablishLink,
    ConnectBusyDiscoveringServices = DiscoveringServices,
    ConnectBusyInitializing = Initialize,
    Disconnecting = TearDownLink,
    Updating = Update
  }
}
