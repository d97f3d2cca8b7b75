using System;
using System.Linq;

namespace Talralor.BleLibrary.Service
{
	/// <summary>
	/// EventArgs for data reads.
	/// </summary>
	public class DataReadEventArgs : EventArgs
	{
		/// <summary>
		/// The result of this read.
		/// </summary>
		public BleResult Result { get; private set; }

		/// <summary>
		/// The read data on success, null otherwise.
		/// </summary>
		public byte[] Data { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DataReadEventArgs" /> class.
		/// </summary>
		/// <param name="result">The result.</param>
		/// <param name="data">The data.</param>
		public DataReadEventArgs(BleResult result, byte[] data)
		{
			// Result is the only thing that tells success from failure; check it before using
			// Data.
			this.Result = result;
			// The array reference is kept as passed, not copied, so later changes to it by the
			// caller or handlers show through Data. Null is accepted without a check and is the
			// expected value when the read did not succeed.
			this.Data = data;
		}
	}
	
    /// <summary>
	/// EventArgs for data writes.
	/// </summary>
	public class DataWrittenEventArgs : EventArgs
	{
		/// <summary>
		/// The result of this write.
		/// </summary>
		public BleResult Result { get; private set; }

		/// <summary>
		/// The written data on success, null otherwise.
		/// </summary>
		public byte[] Data { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DataWrittenEventArgs" /> class.
		/// </summary>
		/// <param name="result">The result.</param>
		/// <param name="data">The data.</param>
		public DataWrittenEventArgs(BleResult result, byte[] data)
		{
			this.Result = result;
			// The array reference is kept as passed, not copied, so any later change to the buffer
			// shows through Data. Null is stored as given and stands for a failed write.
			this.Data = data;
		}
	}
	
	/// <summary>
	/// EventArgs for indication subscriptions as well as indications.
	/// </summary>
	public class IndicationChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The result see class description.
		/// </summary>
		public BleResult Result { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="IndicationChangedEventArgs" /> class.
		/// </summary>
		/// <param name="result">The result.</param>
		public IndicationChangedEventArgs(BleResult result)
		{
			// One args type serves both subscription changes and incoming indications, so Result
			// alone has to carry the outcome.
			this.Result = result;
		}
	}

	/// <summary>
	/// EventArgs for notification subscriptions as well as notifications.
	/// </summary>
	public class NotificationChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The result see class description.
		/// </summary>
		public BleResult Result { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="NotificationChangedEventArgs" /> class.
		/// </summary>
		/// <param name="result">The result.</param>
		public NotificationChangedEventArgs(BleResult result)
		{
			// One args type serves both subscription changes and incoming notifications, so Result
			// alone has to carry the outcome.
			this.Result = result;
		}
	}
}

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// EventArgs for a connect that failed.
	/// </summary>
	public class ConnectFailedEventArgs : EventArgs
	{
		/// <summary>
		/// The result.
		/// </summary>
		public BleResult Result { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectFailedEventArgs" /> class.
		/// </summary>
		/// <param name="result">The result.</param>
		public ConnectFailedEventArgs(BleResult result)
		{
			// The result here is the reason the connect failed; success is reported by a separate
			// args type with no result.
			this.Result = result;
		}
	}
	
	/// <summary>
	/// EventArgs for a change of the connection security.
	/// </summary>
	public class ConnectionSecurityChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Readonly backing field with a getter only: the security object cannot be replaced after
		/// construction, but the object itself is shared, not copied.
		/// </summary>
		readonly IConnectionSecurity security;

		/// <summary>
		/// The new connection security.
		/// </summary>
		public IConnectionSecurity Security
		{
			get { return this.security; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionSecurityChangedEventArgs" /> class.
		/// </summary>
		/// <param name="security">The security.</param>
		public ConnectionSecurityChangedEventArgs(IConnectionSecurity security)
		{
			// Stored without a null check.
			this.security = security;
		}
	}
	
	/// <summary>
	/// EventArgs for a connect that succeeded.
	/// </summary>
	public class ConnectSucceededEventArgs : EventArgs
	{
	}

	/// <summary>
	/// EventArgs for a disconnect that failed.
	/// </summary>
	public class DisconnectFailedEventArgs : EventArgs
	{
		/// <summary>
		/// The result.
		/// </summary>
		public BleResult Result { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DisconnectFailedEventArgs" /> class.
		/// </summary>
		/// <param name="result">The result.</param>
		public DisconnectFailedEventArgs(BleResult result)
		{
			// The result here is the reason the disconnect failed; success is reported by a
			// separate args type with no result.
			this.Result = result;
		}
	}

	/// <summary>
	/// EventArgs for a disconnect that succeeded.
	/// </summary>
	public class DisconnectSucceededEventArgs : EventArgs
	{
	}

	/// <summary>
	/// EventArgs for an update of the connection parameter.
	/// </summary>
	public class ConnectionParameterChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Readonly backing field: the parameter reference is fixed at construction and shared with
		/// the sender, not copied.
		/// </summary>
		readonly IConnectionParameter parameter;

		/// <summary>
		/// The new connection parameter.
		/// </summary>
		public IConnectionParameter Parameter
		{
			get { return this.parameter; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionParameterChangedEventArgs" /> class.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		public ConnectionParameterChangedEventArgs(IConnectionParameter parameter)
		{
			// Stored without a null check.
			this.parameter = parameter;
		}
	}

	/// <summary>
	/// EventArgs to provide the result of a Rssi read.
	/// </summary>
	public class RssiReadEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the peripheral this rssi value has been read from.
		/// </summary>
		public IPeripheral Peripheral { get; private set; }

		/// <summary>
		/// Gets the rssi value.
		/// </summary>
		public int Rssi { get; private set; }

		/// <summary>
		/// Gets the reason why the read failed.
		/// </summary>
		public BleResult Result { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RssiReadEventArgs" /> class.
		/// </summary>
		/// <param name="peripheral">The peripheral.</param>
		/// <param name="rssi">The current rssi value.</param>
		/// <param name="result">The reason why the read failed or <c>BleResult.Ok</c> if read succeeded.</param>
		public RssiReadEventArgs(IPeripheral peripheral, int rssi, BleResult result)
		{
			// Identifies the source of the reading, so one handler can serve several peripherals.
			this.Peripheral = peripheral;
			// The value is stored whatever the result, so it only means something when Result is
			// BleResult.Ok.
			this.Rssi = rssi;
			this.Result = result;
		}
	}

	/// <summary>
	/// EventArgs for service discoveries.
	/// </summary>
	public class ServicesDiscoveredEventArgs : EventArgs
	{
		/// <summary>
		/// The result.
		/// </summary>
		public BleResult Result { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ServicesDiscoveredEventArgs" /> class.
		/// </summary>
		/// <param name="result">The result.</param>
		public ServicesDiscoveredEventArgs(BleResult result)
		{
			// Only the outcome is carried; the discovered services themselves are not part of
			// these args.
			this.Result = result;
		}
	}
}
