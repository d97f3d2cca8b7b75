using System.IO.Ports;

namespace Talralor.DotNETLibrary.Communication.Serial.Driver.Comport {
  /// <summary>
  /// Flags that define special options for the Comport driver
  /// </summary>
  [System.Flags]
  public enum ConnectionOptions {
    None = 0,

    /// <summary>
    /// Close and reopen comport with the given baudrate.
    /// Under windows the comport baudrate is changed to 7 (110) after open.
    /// </summary>
    ForceBaudrateChangeAfterOpen = 1,

    /// <summary>
    /// Default turns on the forced baud rate change, so callers that pass Default get the close and
    /// reopen behaviour.
    /// </summary>
    Default = ForceBaudrateChangeAfterOpen
  }

  /// <summary>
  /// Line settings are read-only here and are fixed by whoever creates the connection. Break, RTS
  /// and DTR are driven through the paired Set and Clear methods.
  /// </summary>
  public interface IComportConnection : IConnection, System.IDisposable {
    /// <summary>
    /// Retrieves the Port name. ( COMxx)
    /// </summary>
    string PortName { get; }

    /// <summary>
    /// Get the configured baudrate
    /// </summary>
    int Baudrate { get; }

    /// <summary>
    /// gets the configured number of databits
    /// </summary>
    int Databits { get; }

    /// <summary>
    /// gets the configured number of stopbits
    /// </summary>
    StopBits Stopbits { get; }

    /// <summary>
    /// Get the configured parity
    /// </summary>
    Parity Parity { get; }

    /// <summary>
    /// Get the configured handshake
    /// </summary>
    Handshake Handshake { get; }

    /// <summary>
    /// Raised when a break condition is seen on the line, separately from ErrorDetected.
    /// </summary>
    event System.EventHandler BreakDetected;

    event System.EventHandler ErrorDetected;

    void DiscardInputBuffer();

    void DiscardOutputBuffer();

    void SetBreak();

    void ClearBreak();

    void SetRts();

    void ClearRts();

    void SetDtr();

    void ClearDtr();
  }
}
