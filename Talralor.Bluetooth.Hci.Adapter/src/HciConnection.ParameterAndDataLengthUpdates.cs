/*
 * Issues and awaits the connection parameter and data length procedures on an LE connection, and
 * exposes its security and credit based channel events. The constructor sets up state, locks and
 * empty event handlers, and subscribes to host controller events. FlushPendingEvents replays
 * events buffered before the connection was set up. UpdateParameters and UpdateDataLength share
 * one pattern under procedureLock: attach a helper's handler to the host controller, send the HCI
 * command, block on WaitHandle.WaitAny, and detach in finally. Because procedureLock is held for
 * the whole wait, only one procedure runs at a time, and the reply methods block until it ends.
 */
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Core.Smp;
using Talralor.DotNETLibrary.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable 4014

namespace Talralor.Bluetooth.Hci.Adapter
{
  internal sealed partial class HciConnection : IConnection, IDisposable
  {
    /// <summary>
    /// Event that is raised with the status of an authentication
    /// </summary>
    public event EventHandler<AuthenticationStatusEventArgs> AuthenticationStatus
    {
      add { authenticationStatusHandler += value; }
      remove { authenticationStatusHandler -= value; }
    }
    /// <summary>
    /// Event that is raised when the peer needs security
    /// </summary>
    public event EventHandler<SecurityRequestEventArgs> SecurityRequest
    {
      add { securityRequestHandler += value; }
      remove { securityRequestHandler -= value; }
    }

    /// <summary>
    /// Event that is raised when another device attempts to establish an L2CAP LE credit based channel
    /// </summary>
    public event EventHandler<LeCreditBasedConnectionRequestEventArgs> LeCreditBasedConnectionRequest
    {
      add { leCreditBasedConnectionRequestHandler += value; }
      remove { leCreditBasedConnectionRequestHandler -= value; }
    }
    /// <summary>
    /// Event that is raised when an L2CAP LE credit based channel has received more credits
    /// </summary>
    public event EventHandler<LeCreditBasedConnectionCreditsReceivedEventArgs> LeCreditBasedConnectionCreditsReceived
    {
      add { leCreditBasedConnectionCreditsReceivedHandler += value; }
      remove { leCreditBasedConnectionCreditsReceivedHandler -= value; }
    }
    /// <summary>
    /// Event that is raised when an L2CAP LE credit based channel is being closed
    /// </summary>
    public event EventHandler<LeCreditBasedConnectionClosedEventArgs> LeCreditBasedConnectionClosed
    {
      add { leCreditBasedConnectionClosedHandler += value; }
      remove { leCreditBasedConnectionClosedHandler -= value; }
    }
    /// <summary>
    /// Event that is raised when data was received over an L2CAP LE credit based channel
    /// </summary>
    public event EventHandler<LeCreditBasedConnectionRxEventArgs> LeCreditBasedConnectionRx
    {
      add { leCreditBasedConnectionRxHandler += value; }
      remove { leCreditBasedConnectionRxHandler -= value; }
    }

    private event EventHandler<AuthenticationParameterArgs> AuthenticationParameterReplied
    {
      add { authParameterReplyHandler += value; }
      remove { authParameterReplyHandler -= value; }
    }

    private event EventHandler<SmpPairingFailedReason> PairingFailed
    {
      add { smpPairingFailedHandler += value; }
      remove { smpPairingFailedHandler -= value; }
    }

    private event EventHandler<string> PasskeyEntryReplied
    {
      add { passkeyEntryReplyHandler += value; }
      remove { passkeyEntryReplyHandler -= value; }
    }

    private event EventHandler<bool> DisplayMatchReplied
    {
      add { displayMatchReplyHandler += value; }
      remove { displayMatchReplyHandler -= value; }
    }

    /// <summary>
    /// Builds the connection in an open state with default link values and subscribes it to host
    /// controller events before returning.
    /// </summary>
    internal HciConnection(Talralor.Bluetooth.Adapter.IAdapter adapter, ushort handle, Role role, BluetoothAddress peerAddress, ConnectionParameter connectionParameter)
    {
      requestIdentifier = 1;
      // The handlers assigned here start as empty delegates, so raising them needs no null check,
      // and removing subscribers never removes the empty one.
      parameterUpdatedHandler = delegate { };
      securityUpdatedHandler = delegate { };
      dataLengthUpdatedHandler = delegate { };
      attMtuUpdatedHandler = delegate { };
      physUpdatedHandler = delegate { };
      authenticationPasskeyDisplayHandler = delegate { };
      authenticationPasskeyEntryHandler = delegate { };
      authenticationPasskeyCompleteHandler = delegate { };
      authenticationStatusHandler = delegate { };
      securityRequestHandler = delegate { };
      leCreditBasedConnectionCreditsReceivedHandler = delegate { };
      leCreditBasedConnectionClosedHandler = delegate { };
      leCreditBasedConnectionRxHandler = delegate { };
      authParameterReplyHandler = delegate { };
      smpPairingFailedHandler = delegate { };
      passkeyEntryReplyHandler = delegate { };
      displayMatchReplyHandler = delegate { };

      logger = LogManager.GetLogger(string.Format("Talralor.Bluetooth.Hci.Adapter.Connection({0}, {1})", peerAddress, role));
      random = new Random();

      /*
       * Initialize connection
       */

      disposed = false;

      owningAdapter = adapter;
      connectionHandle = handle;
      localRole = role;
      this.peerAddress = peerAddress;
      parameter = connectionParameter;
      bleEvents = new List<BleEvent>();
      eventLock = new object();
      procedureLock = new object();
      attMtuLock = new object();
      pendingLock = new object();
      creditLock = new object();
      channels = new Dictionary<ushort, ChannelEntry>();

      IsDisconnected = false;

      security = new ConnectionSecurity(1, 1);
      dataLength = new ConnectionDataLength();
      // 23 octets is the default ATT MTU of Bluetooth LE, used until an exchange changes it.
      attMtu = 23;
      phys = new ConnectionPhys(Phy.None, Phy.None);

      gattClient = new Gattc(this);

      // Subscribed last, so the handler only runs once every field above is set.
      HostController.EventReceived += OnEventReceived;
    }

    /// <summary>
    /// Replays the buffered events in arrival order under eventLock, then sets the buffer to null;
    /// a second call finds null and does nothing.
    /// </summary>
    internal void FlushPendingEvents()
    {
      lock (eventLock)
      {
        // Handle events which happenend before this connection got established
        if (bleEvents != null)
        {
          foreach (var bleEvent in bleEvents)
          {
            HandleEvent(bleEvent);
          }

          bleEvents = null;
        }
      }
    }

    /// <summary>
    /// Blocks until the controller reports the update, the request is refused, the link drops, the
    /// token is cancelled or one wait exceeds timeout in milliseconds. The int arguments are cast
    /// to ushort, so negative or oversized values wrap instead of failing.
    /// </summary>
    public void UpdateParameters(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
    {
      /*
       * Update connection parameters
       */

      var waiter = new ConnectionParameterUpdateWaiter();
      waiter.Connection = this;

      lock (procedureLock)
      {
        EnsureUsable();

        waiter.UpdateEvent = null;
        waiter.UpdateEventSignal = new AutoResetEvent(false);
        waiter.UpdateResponse = null;
        waiter.UpdateResponseSignal = new AutoResetEvent(false);
        waiter.ConnectionCompleteSignal = new AutoResetEvent(false);
        var eventHandler = new EventHandler<BleEventReceivedEventArgs>(waiter.OnBleEventReceived);

        Log.Info($"Update connection parameters... (Interval:{Utility.TimeunitToMs(minInterval, Timeunit.ConnectionEvents)}ms/{Utility.TimeunitToMs(maxInterval, Timeunit.ConnectionEvents)}ms Latency:{slaveLatency} Timeout:{Utility.TimeunitToMs(supervisionTimeout, Timeunit.PollInterval)}ms)");

        // The waiter's handler is attached before the command is sent, so a fast reply cannot be
        // missed.
        try
        {
          ((Adapter)this.Adapter).HostController.EventReceived += eventHandler;
          ((Adapter)this.Adapter).HostController.ConnectionParameterUpdate(Handle, (ushort)minInterval, (ushort)maxInterval, (ushort)slaveLatency, (ushort)supervisionTimeout, (ushort)0, (ushort)ushort.MaxValue);
          // Loops because one procedure can take several steps. For example, a slave whose update
          // fails with UnsupportedRemoteFeature sends an L2CAP request, gets an accepting
          // response, and waits again for the final update event.
          while (true)
          {
            // WaitAny returns the lowest index when several handles are set, so a lost connection
            // wins over a response or event set at the same time. The timeout restarts on each
            // pass, so the total wait can exceed it.
            var waitHandles = new WaitHandle[] { waiter.ConnectionCompleteSignal, waiter.UpdateResponseSignal, waiter.UpdateEventSignal, cancellationToken.WaitHandle };
            var index = WaitHandle.WaitAny(waitHandles, timeout);
            if (index == WaitHandle.WaitTimeout)
            {
              throw new Exception("Unable to update the connection parameter (timeout)");
            }
            else if (ReferenceEquals(waitHandles[index], waiter.UpdateEventSignal))
            {
              if (waiter.UpdateEvent.Status == HciErrorCode.Success)
              {
                break;
              }
              else if (Role == Role.Slave && waiter.UpdateEvent.Status == HciErrorCode.UnsupportedRemoteFeature)
              {
                // requestIdentifier++ sends the current value and then increments it. Starting
                // from 1, the first request uses 1 and the next uses 2.
                HostController.L2capSignalingConnectionParameterUpdateRequest(Handle, requestIdentifier++, (ushort)minInterval, (ushort)maxInterval, (ushort)slaveLatency, (ushort)supervisionTimeout);
                continue;
              }
              else
              {
                throw new HciStatusException(string.Format("Update of connection parameters failed (Reason:{0})", waiter.UpdateEvent.Status), waiter.UpdateEvent.Status);
              }
            }
            else if (ReferenceEquals(waitHandles[index], waiter.UpdateResponseSignal))
            {
              // An accepted L2CAP response only means the peer will start the update, so the loop
              // waits on for the update event.
              if (waiter.UpdateResponse.Accept)
              {
                continue;
              }
              else
              {
                throw new HciStatusException("Connection parameter request not accepted", HciErrorCode.UnacceptableConnectionParameters);
              }
            }
            else if (ReferenceEquals(waitHandles[index], waiter.ConnectionCompleteSignal))
            {
              throw new Exception("Connection lost");
            }
            else if (ReferenceEquals(waitHandles[index], cancellationToken.WaitHandle))
            {
              throw new Exception("Connection parameter update cancelled");
            }
            else
            {
              throw new Exception("Unable to update the connection parameter");
            }
          }
        }
        finally
        {
          ((Adapter)this.Adapter).HostController.EventReceived -= eventHandler;
        }
      }
    }

    /// <summary>
    /// Runs the blocking call on the thread pool. A token cancelled before start cancels the task
    /// without running the update. The call itself can still throw its own cancellation Exception.
    /// </summary>
    public Task UpdateParametersAsync(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
    {
      return Task.Run(() => UpdateParameters(minInterval, maxInterval, slaveLatency, supervisionTimeout, timeout, cancellationToken), cancellationToken);
    }

    /// <summary>
    /// Replies only to the pending peer request with a matching identifier. Stale or duplicate
    /// identifiers, and calls after disposal or disconnection, are silently ignored.
    /// </summary>
    public void ParameterUpdateRequestReply(byte identifier, bool accept)
    {
      lock (procedureLock)
      {
        if (!disposed && !IsDisconnected && pendingParameterUpdateRequest != null && identifier == pendingParameterUpdateRequest.Identifier)
        {
          ((Adapter)this.Adapter).HostController.L2capSignalingConnectionParameterUpdateResponse(Handle, identifier, accept);
          if (accept)
          {
            Log.Info($"Update connection parameter request accepted (Interval:{Utility.TimeunitToMs(pendingParameterUpdateRequest.MinInterval, Timeunit.ConnectionEvents)}ms/{Utility.TimeunitToMs(pendingParameterUpdateRequest.MaxInterval, Timeunit.ConnectionEvents)}ms Latency:{pendingParameterUpdateRequest.SlaveLatency} Timeout:{Utility.TimeunitToMs(pendingParameterUpdateRequest.SupervisionTimeout, Timeunit.PollInterval)}ms)");
            // Started without awaiting, because this method holds procedureLock and the update
            // would block on it; the update runs once the lock is released, and its failure goes
            // unobserved.
            UpdateParametersAsync(pendingParameterUpdateRequest.MinInterval, pendingParameterUpdateRequest.MaxInterval, pendingParameterUpdateRequest.SlaveLatency, pendingParameterUpdateRequest.SupervisionTimeout);
          }
          else
          {
            Log.Info("Update connection parameter request rejected");
          }

          // Cleared after replying, so a second reply with the same identifier does nothing.
          pendingParameterUpdateRequest = null;
        }
      }
    }

    /// <summary>
    /// Sends the accept reply with the given values cast to ushort and does not wait for the
    /// result. Does nothing once the connection is disposed or disconnected.
    /// </summary>
    public void RemoteParameterUpdateRequestAccept(int minInterval, int maxInterval, int slaveLatency, int supervisionTimeout)
    {
      lock (procedureLock)
      {
        if (!disposed && !IsDisconnected)
        {
          ((Adapter)this.Adapter).HostController.RemoteConnectionParameterRequestReply(Handle, (ushort)minInterval, (ushort)maxInterval, (ushort)slaveLatency, (ushort)supervisionTimeout, (ushort)0, ushort.MaxValue);
        }
      }
    }

    /// <summary>
    /// Sends the negative reply with the given reason; like the accept, it does nothing after
    /// disposal or disconnection.
    /// </summary>
    public void RemoteParameterUpdateRequestReject(HciErrorCode reason)
    {
      lock (procedureLock)
      {
        if (!disposed && !IsDisconnected)
        {
          ((Adapter)this.Adapter).HostController.RemoteConnectionParameterRequestNegativeReply(Handle, reason);
        }
      }
    }

    /// <summary>
    /// Requests a new maximum TX payload and waits once for the change, for at most timeout
    /// milliseconds. It does not loop.
    /// </summary>
    public void UpdateDataLength(int txOctets, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
    {
      /*
       * Update data length
       */

      var state = new DataLengthUpdateState();
      state.Connection = this;

      lock (procedureLock)
      {
        EnsureUsable();

        // Checked before any handler is attached, so the unsupported case leaves no subscription
        // behind.
        if (!((Adapter)this.Adapter).HostController.LocalSupportedFeatures.LEDataPacketLengthExtension)
        {
          throw new NotSupportedException("This dongle doesn't support data length update by the application");
        }

        state.DataLengthSignal = new AutoResetEvent(false);
        state.ConnectionCompleteSignal = new AutoResetEvent(false);
        var eventHandler = new EventHandler<BleEventReceivedEventArgs>(state.OnBleEventReceived);

        try
        {
          ((Adapter)this.Adapter).HostController.EventReceived += eventHandler;

          ushort txOctetsToApply, txTimeToApply;
          // Zero or negative means use the adapter's maximum. Otherwise the value is clamped to
          // it: with a maximum of 251, a request of 100 gives 100 and 300 gives 251.
          if (txOctets <= 0)
          {
            txOctetsToApply = ((Adapter)this.Adapter).MaximumDataLength.MaxSupportedTxOctets;
          }
          else
          {
            // The cast happens before Math.Min, so a value above 65535 wraps first: 70000 becomes
            // 4464, which is then clamped to the maximum.
            txOctetsToApply = Math.Min(((Adapter)this.Adapter).MaximumDataLength.MaxSupportedTxOctets, (ushort)txOctets);
          }

          // The TX time is always the adapter's maximum, whatever octet count is requested.
          txTimeToApply = ((Adapter)this.Adapter).MaximumDataLength.MaxSupportedTxTime;

          Log.Info($"Update data length... (TX:{txOctetsToApply}octets)");

          /* HCI_LE_Data_Length_Change event will not be generated when the parameters match */
          if (DataLength.MaxTxOctets == txOctetsToApply)
          {
            Log.Info("Update data length skipped because already set");
            return;
          }

          ((Adapter)this.Adapter).HostController.DataLengthUpdate(Handle, txOctetsToApply, txTimeToApply);

          // Index order decides ties the same way as in UpdateParameters: connection loss first,
          // then the data length change, then cancellation.
          var waitHandles = new WaitHandle[] { state.ConnectionCompleteSignal, state.DataLengthSignal, cancellationToken.WaitHandle };
          var index = WaitHandle.WaitAny(waitHandles, timeout);
          if (index == WaitHandle.WaitTimeout)
          {
            throw new Exception("Unable to update the data length (timeout)");
          }

          if (ReferenceEquals(waitHandles[index], state.DataLengthSignal))
          {
            return;
          }
          else if (ReferenceEquals(waitHandles[index], state.ConnectionCompleteSignal))
          {
            throw new Exception("Connection lost");
          }
          else if (ReferenceEquals(waitHandles[index], cancellationToken.WaitHandle))
          {
            throw new Exception("Data length update cancelled");
          }
          else
          {
            throw new Exception("Unable to update the data length");
          }
        }
        finally
        {
          ((Adapter)this.Adapter).HostController.EventReceived -= eventHandler;
        }
      }
    }

    /// <summary>
    /// Wraps UpdateDataLength on the thread pool; a token already cancelled before the task starts
    /// cancels it without running.
    /// </summary>
    public Task UpdateDataLengthAsync(int txOctets, int timeout = 1000, CancellationToken cancellationToken = default(CancellationToken))
    {
      return Task.Run(() => UpdateDataLength(txOctets, timeout, cancellationToken), cancellationToken);
    }
  }
}
