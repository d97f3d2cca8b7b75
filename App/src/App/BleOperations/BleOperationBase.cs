/*
 * Runs one operation with an optional timeout and cancellation, and delivers at most one result to
 * the callback given to Start. Start stores the callback, arms a one-shot timer and calls the
 * subclass's OnStart. The subclass, the timer or the token later calls Finish, which disposes the
 * timer and token registration, runs the OnCompleted and OnFinishing hooks and invokes the
 * callback. The callback fields are guarded by a lock on the instance, and only the first Finish
 * after Start reaches the callback.
 */
using System;
using System.Threading;
using Talralor.BleLibrary;
using Talralor.DotNETLibrary.Log;

namespace App.BleOperations {
    internal abstract class BleOperationBase : IBleOperation {
        private Timer timeoutTimer;
        protected readonly int timeoutMs;
        private ResultCallback resultHandler;

        private static readonly ILog Log = LogManager.GetLogger(typeof(BleOperationBase));
        private CancellationToken cancellationToken;

        private CancellationTokenRegistration cancellationRegistration;

        private CancellationToken Token {
            get { return cancellationToken; }
            set { cancellationToken = value; }
        }

        private CancellationTokenRegistration Registration {
            get { return cancellationRegistration; }
            set { cancellationRegistration = value; }
        }

        protected abstract void OnStart();

        internal BleOperationBase(int timeoutMs, CancellationToken cancellationToken = default(CancellationToken)) {
            this.timeoutMs = timeoutMs;
            Token = cancellationToken;
        }

        protected void Finish(BleResult result) {
            lock (this) {
                // A null handler means Finish already ran or Start was never called, so later
                // calls from the timer, the token or the subclass are dropped here; this is what
                // keeps the result single.
                if (resultHandler == null) {
                    Log.WarnFormat("[{0}] gotResult() aborted because resultHandler is null", ToString());
                    return;
                }

                if (timeoutTimer != null) {
                    timeoutTimer.Dispose();
                    timeoutTimer = null;
                }

                CancellationTokenRegistration registration = Registration;
                registration.Dispose();
                Registration = default(CancellationTokenRegistration);
                OnCompleted(result);
                Log.DebugFormat("[{0}] Result: {1}", ToString(), result);
                OnFinishing();
                // The field is cleared before the handler runs, so a Finish re-entered from the
                // handler (the lock allows this on the same thread) returns at the null check.
                ResultCallback handler = resultHandler;
                resultHandler = null;
                handler.Invoke(this, result);
            }
        }

        public virtual bool CanStart(IBleOperation other) {
            return false;
        }

        public void Start(ResultCallback handler) {
            lock (this) {
                Log.DebugFormat("[{0}] Starting", ToString());
                resultHandler = handler;
                // Zero or a negative timeout arms no timer; otherwise the timer fires once, so
                // 5000 gives Timeout after five seconds unless Finish comes first.
                if (timeoutMs > 0) {
                    timeoutTimer?.Dispose();
                    timeoutTimer = new Timer(OnTimeout, null, timeoutMs, Timeout.Infinite);
                }
            }

            try {
                if (!Token.IsCancellationRequested) {
                    OnStart();
                    Registration = Token.Register(OnCancelled);
                }

                // This second check ends the operation with Cancelled when the token was already
                // cancelled, so OnStart was skipped, or was cancelled while OnStart ran; any later
                // Finish is then ignored.
                if (Token.IsCancellationRequested) {
                    Finish(BleResult.Cancelled);
                }
            } catch (Exception ex) {
                Log.Error(string.Format("Error executing command {0}", ToString()), ex);
                Finish(BleResult.UnknownError);
            }
        }

        private void OnTimeout(object state) {
            Finish(BleResult.Timeout);
        }

        private void OnCancelled() {
            Finish(BleResult.Cancelled);
        }

        protected virtual void OnCompleted(BleResult result) {
        }

        protected virtual void OnFinishing() {
        }
    }
}
