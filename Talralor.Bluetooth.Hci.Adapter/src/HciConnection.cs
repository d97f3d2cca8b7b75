/*
 * Holds the state of one Bluetooth connection kept by the HCI adapter: its fixed handle, peer
 * address and local role, plus values that change over the connection's life, such as parameters,
 * security, data length, ATT MTU and PHYs. Each changing value has a private setter that stores
 * the new value and then passes a matching updated event to RaiseAsync, so subscribers hear of
 * every change made inside the class. Event subscriptions go through custom add and remove
 * accessors that swap the delegate field with a compare-and-exchange loop instead of a lock. The
 * host controller and the adapter's FIFO work queue are both reached by casting the owning adapter
 * to the concrete Adapter type.
 */
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using System;
using System.Threading;
using System.Threading.Tasks;
using Talralor.DotNETLibrary.Log;
using System.Collections.Generic;
using Talralor.Bluetooth.Core.Smp;

namespace Talralor.Bluetooth.Hci.Adapter
{
	/// <summary>
	/// Describes a Bluetooth Line Connection
	/// </summary>
	internal sealed partial class HciConnection : IConnection, IDisposable
	{
		#region private Connection Fields

		private Random random;
		private bool disposed;
		private bool isDataLengthPending;
		private Task pairingTask;
		private byte requestIdentifier;
		private ConnectionParameterUpdateRequestEventArgs pendingParameterUpdateRequest;
		private PendingLeCreditRequest pendingRequest;
		private Dictionary<ushort, ChannelEntry> channels;
		private List<BleEvent> bleEvents;

		/// <summary>
		/// Separate lock objects let unrelated kinds of work avoid contending for one monitor;
		/// being readonly, none can be swapped out while a thread is waiting on it.
		/// </summary>
		internal readonly object eventLock;
		internal readonly object procedureLock;
		internal readonly object attMtuLock;
		internal readonly object pendingLock;
		internal readonly object creditLock;

		private bool disconnectState;
		/// <summary>
		/// These readonly fields can only be assigned during construction, so Handle, Address and
		/// Role stay fixed for the life of the object.
		/// </summary>
		private readonly ushort connectionHandle;
		private readonly BluetoothAddress peerAddress;
		private readonly Role localRole;
		private readonly IGattc gattClient;
		private readonly IAdapter owningAdapter;
		private readonly ILog logger;

		#endregion

		#region private Connection Events

		private EventHandler<ConnectionParameterUpdatedEventArgs> parameterUpdatedHandler;
		private EventHandler<ConnectionParameterUpdateRequestEventArgs> parameterUpdateRequestHandler;
		private EventHandler<ConnectionRemoteParameterUpdateRequestEventArgs> remoteParameterUpdateRequestHandler;
		private EventHandler<ConnectionSecurityUpdatedEventArgs> securityUpdatedHandler;
		private EventHandler<ConnectionDataLengthUpdatedEventArgs> dataLengthUpdatedHandler;
		private EventHandler<AttMtuUpdatedEventArgs> attMtuUpdatedHandler;
		private EventHandler<ConnectionPhysUpdatedEventArgs> physUpdatedHandler;

		private EventHandler<AuthenticationParameterRequestEventArgs> authParameterRequestHandler;
		private EventHandler<AuthenticationPasskeyDisplayEventArgs> authenticationPasskeyDisplayHandler;
		private EventHandler<AuthenticationPasskeyEntryEventArgs> authenticationPasskeyEntryHandler;
		private EventHandler<AuthenticationPasskeyCompleteEventArgs> authenticationPasskeyCompleteHandler;
		private EventHandler<AuthenticationStatusEventArgs> authenticationStatusHandler;
		private EventHandler<SecurityRequestEventArgs> securityRequestHandler;

		private EventHandler<LeCreditBasedConnectionRequestEventArgs> leCreditBasedConnectionRequestHandler;
		private EventHandler<LeCreditBasedConnectionCreditsReceivedEventArgs> leCreditBasedConnectionCreditsReceivedHandler;
		private EventHandler<LeCreditBasedConnectionClosedEventArgs> leCreditBasedConnectionClosedHandler;

		private EventHandler<LeCreditBasedConnectionRxEventArgs> leCreditBasedConnectionRxHandler;

		private EventHandler<AuthenticationParameterArgs> authParameterReplyHandler;
		private EventHandler<SmpPairingFailedReason> smpPairingFailedHandler;
		private EventHandler<string> passkeyEntryReplyHandler;
		private EventHandler<bool> displayMatchReplyHandler;
		#endregion

		#region public Connection Properties

		public bool IsDisconnected
		{
			get { return disconnectState; }
            // The setter is private, so only this class can mark the connection as disconnected.
            private set { disconnectState = value; }
		}

        public ushort Handle
		{
			get { return connectionHandle; }
        }

        public BluetoothAddress Address
		{
			get { return peerAddress; }
        }

		public Role Role
		{
			get { return localRole; }
        }

		private ConnectionParameter parameter; // values get set only internally

		public ConnectionParameter Parameter
		{
			get { return parameter; }
			// The field is written before the event is raised, so a handler reading Parameter sees
			// the new value; there is no equality check, so assigning an unchanged value still
			// raises the event.
			private set
			{
				parameter = value;
				this.RaiseAsync(parameterUpdatedHandler, this,
					new ConnectionParameterUpdatedEventArgs(parameter));
			}
        }

		private ConnectionSecurity security;

		public ConnectionSecurity Security
		{
			get { return security; } 
			// Same store-then-raise pattern as Parameter; each assignment raises SecurityUpdated,
			// even when the value is unchanged.
			private set
			{
				security = value;
				this.RaiseAsync(securityUpdatedHandler, this,
					new ConnectionSecurityUpdatedEventArgs(security));
			}
		}

		private ConnectionDataLength dataLength; // values get set only internally

        public ConnectionDataLength DataLength
		{
			get { return dataLength; }
			private set
			{
				dataLength = value;
				this.RaiseAsync(dataLengthUpdatedHandler, this,
					new ConnectionDataLengthUpdatedEventArgs(dataLength));
			}
        }

		private int attMtu; // value gets set only internally

        public int AttMtu
		{
			get { return attMtu; }
			// Every assignment raises AttMtuUpdated with the stored value, including an assignment
			// of the current MTU.
			private set
			{
				attMtu = value;
				this.RaiseAsync(attMtuUpdatedHandler, this,
					new AttMtuUpdatedEventArgs(attMtu));
			}
        }

		private ConnectionPhys phys; // value gets set only internally

		public ConnectionPhys Phys
		{
			get { return phys; }
			private set
			{
				phys = value;
				this.RaiseAsync(physUpdatedHandler, this,
					new ConnectionPhysUpdatedEventArgs(phys));
			}
        }

		public IGattc Gattc
		{
			get { return gattClient; }
		}

		public IAdapter Adapter
		{
			get { return owningAdapter; }
		}

		public ILog Log
		{
			get { return logger; }
		}

		private HostController HostController
		{
			// The explicit cast throws InvalidCastException if the owning adapter is not the
			// concrete Adapter type, and NullReferenceException if it is null.
			get { return ((Adapter)this.Adapter).HostController; }
		}

		// Gets the FifoExecution object
		private Talralor.DotNETLibrary.Utility.FifoExecution AdapterExecutionQueue
		{
			// Uses the same cast as HostController, so it fails in the same cases.
			get { return ((Adapter)this.Adapter).WorkQueue; }
		}
        #endregion

		#region public Connection Events

		/// <summary>
		/// Explicit accessors keep each handler in a private field, so that field can be passed by
		/// ref to AddHandler and RemoveHandler and read directly when the event is raised.
		/// </summary>
		public event EventHandler<ConnectionParameterUpdatedEventArgs> ParameterUpdated
		{
			add { AddHandler(ref parameterUpdatedHandler, value); }
			remove { RemoveHandler(ref parameterUpdatedHandler, value); }
		}

		public event EventHandler<ConnectionParameterUpdateRequestEventArgs> ParameterUpdateRequest
		{
			add { AddHandler(ref parameterUpdateRequestHandler, value); }
			remove { RemoveHandler(ref parameterUpdateRequestHandler, value); }
		}

		public event EventHandler<ConnectionRemoteParameterUpdateRequestEventArgs> RemoteParameterUpdateRequest
		{
			add { AddHandler(ref remoteParameterUpdateRequestHandler, value); }
			remove { RemoveHandler(ref remoteParameterUpdateRequestHandler, value); }
		}

		public event EventHandler<ConnectionSecurityUpdatedEventArgs> SecurityUpdated
		{
			add { AddHandler(ref securityUpdatedHandler, value); }
			remove { RemoveHandler(ref securityUpdatedHandler, value); }
		}

		public event EventHandler<ConnectionDataLengthUpdatedEventArgs> DataLengthUpdated
		{
			add { AddHandler(ref dataLengthUpdatedHandler, value); }
			remove { RemoveHandler(ref dataLengthUpdatedHandler, value); }
		}

		public event EventHandler<AttMtuUpdatedEventArgs> AttMtuUpdated
		{
			add { AddHandler(ref attMtuUpdatedHandler, value); }
			remove { RemoveHandler(ref attMtuUpdatedHandler, value); }
		}

		public event EventHandler<ConnectionPhysUpdatedEventArgs> PhysUpdated
		{
			add { AddHandler(ref physUpdatedHandler, value); }
			remove { RemoveHandler(ref physUpdatedHandler, value); }
		}

		public event EventHandler<AuthenticationParameterRequestEventArgs> AuthenticationParameterRequest
		{
			add { AddHandler(ref authParameterRequestHandler, value); }
			remove { RemoveHandler(ref authParameterRequestHandler, value); }
		}

		public event EventHandler<AuthenticationPasskeyDisplayEventArgs> AuthenticationPasskeyDisplay
		{
			add { AddHandler(ref authenticationPasskeyDisplayHandler, value); }
			remove { RemoveHandler(ref authenticationPasskeyDisplayHandler, value); }
		}

		public event EventHandler<AuthenticationPasskeyEntryEventArgs> AuthenticationPasskeyEntry
		{
			add { AddHandler(ref authenticationPasskeyEntryHandler, value); }
			remove { RemoveHandler(ref authenticationPasskeyEntryHandler, value); }
		}

		public event EventHandler<AuthenticationPasskeyCompleteEventArgs> AuthenticationPasskeyComplete
		{
			add { AddHandler(ref authenticationPasskeyCompleteHandler, value); }
			remove { RemoveHandler(ref authenticationPasskeyCompleteHandler, value); }
		}

		// Thread-safe subscription without locking
		private static void AddHandler<T>(ref EventHandler<T> handler, EventHandler<T> value)
		{
			// The loop starts from a snapshot of the field and retries until no other thread has
			// changed the field between the read and the write.
			EventHandler<T> current = handler;
			EventHandler<T> previous;
			do
			{
				previous = current;
				// Delegate.Combine builds a new delegate rather than changing previous; when
				// previous is null it returns value itself.
				EventHandler<T> combined = (EventHandler<T>)Delegate.Combine(previous, value);
				// CompareExchange stores combined only if the field still holds previous, and
				// returns whatever the field held. For example, with the field holding A, two
				// threads adding B and C both read A; one writes A+B, the other gets A+B back,
				// loops, and writes A+B+C, so neither subscription is lost.
				current = Interlocked.CompareExchange(ref handler, combined, previous);
			} while (current != previous);
		}

		private static void RemoveHandler<T>(ref EventHandler<T> handler, EventHandler<T> value)
		{
			EventHandler<T> current = handler;
			EventHandler<T> previous;
			do
			{
				previous = current;
				// Delegate.Remove drops the last occurrence of value; if value is not subscribed
				// it returns previous, so the exchange succeeds without a change, and removing the
				// only handler leaves the field null.
				EventHandler<T> reduced = (EventHandler<T>)Delegate.Remove(previous, value);
				// As in AddHandler, a concurrent change makes the exchange return a different
				// delegate, and the removal is retried against that newer list.
				current = Interlocked.CompareExchange(ref handler, reduced, previous);
			} while (current != previous);
		}
		#endregion
    }
}
