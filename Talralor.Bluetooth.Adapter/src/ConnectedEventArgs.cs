namespace Talralor.Bluetooth.Adapter
{
	/// <summary>
	/// Event argument for the connected event
	/// </summary>
	public class ConnectedEventArgs
	{
		/// <summary>
		/// Gets the connection
		/// </summary>
		public IConnection Connection { get; private set; }

		/// <summary>Constructor</summary>
		/// <param name="connection">A connection is passed in</param>
		public ConnectedEventArgs(IConnection connection)
		{
			// Stored as passed, without a null check; the private setter keeps it unchanged for
			// listeners after construction.
			this.Connection = connection;
		}
	}
}
