using System;

namespace Talralor.Bluetooth.Hci
{
  /// <summary>
  /// Is thrown when there is an action that was requested on a connection that does no longer exist or was never created
  /// </summary>
  public class HciConnectionClosedException : Exception
  {
    /// <summary>
    /// The connection handle of the closed connection
    /// </summary>
    private readonly ushort handle;


    #region LifeCycle

    /// <summary>
    /// Creates an instance of this exception
    /// </summary>
    /// <param name="handle">The connection handle of the closed connection</param>
    internal HciConnectionClosedException(ushort handle) : base(String.Format("No connection with handle {0} exists", handle))
    {
      // The handle is kept so callers can tell which connection the request targeted; the message
      // already includes it as text.
      this.handle = handle;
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
    #endregion
  }
}
