namespace Talralor.BleLibrary.Extention
{
  /// <summary>
  /// Enum describing the modes a <see cref="IEnhancedPeripheral"/> can have.
  /// </summary>
  public enum PeripheralMode
  {
    /// <summary>
    /// Indicates that the peripheral is inactive and will not try to establish a connection and update itself.
    /// </summary>
    Inactive,

    /// <summary>
    /// Indicates that the peripheral is active and will try to establish a connection and update itself.
    /// </summary>
    Active,

    /// <summary>
    /// Indicates that the peripheral is in <b>manual mode</b> and will leave connecting and updating to the developer.
    /// </summary>
    Manual
  }
}
