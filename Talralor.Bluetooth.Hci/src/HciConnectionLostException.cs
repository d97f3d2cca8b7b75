using System;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Hci
{
  /// <summary>
  /// Is thrown when the connection is lost or dies. Probable cases are loss of range (supervision timeout) or link key bad (auth fail)
  /// </summary>
  public class HciConnectionLostException : Exception
  {
    /// <summary>
    /// The connection handle of the closed connection
    /// </summary>
    private readonly ushort handle;
    /// <summary>
    /// The reason the connection was closed. Probable cases are loss of range (supervision timeout) or link key bad (auth fail)
    /// </summary>
    private readonly HciErrorCode reason;

    #region LifeCycle

    /// <summary>
    /// Creates an instance of this exception
    /// </summary>
    /// <param name="handle">The connection handle of the connection that was closed</param>
    /// <param name="reason">The error code that indicates why the connection was closed</param>
    internal HciConnectionLostException(ushort handle, HciErrorCode reason) : base(String.Format("Connection with handle {0} lost ({1})", handle,reason))
    {
      this.handle = handle;
      // Holds the error code reported when the link went down, for example a supervision timeout
      // or an authentication failure. It also appears in the message text.
      this.reason = reason;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The connection handle of the connection that was closed
    /// </summary>
    public ushort Handle
    {
      get { return handle; }
    }

    /// <summary>
    /// The reason the connection was closed. Probable cases are loss of range (supervision timeout) or link key bad (auth fail)
    /// </summary>
    public HciErrorCode Reason
    {
      get { return reason; }
    }

    #endregion
  }
}
