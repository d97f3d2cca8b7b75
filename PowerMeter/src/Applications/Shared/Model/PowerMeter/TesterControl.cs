namespace Applications.Shared.Model.PowerMeter
{
    using System;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Talralor.Bluetooth.Connectivity.Testing;
    using Talralor.DotNETLibrary.Log;
    using Talralor.DotNETLibrary.Utility;

    /// <summary>
    /// Implements the control of a tester to measure the RSSI on a set RF channel.
    /// </summary>
    public class TesterControl : IDisposable
    {
        /// <summary>
        /// The update interval in milliseconds.
        /// </summary>
        private const int TestInterval = 250;

        /// <summary>
        /// Logging.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Holds the <see cref="ITester"/> instance.
        /// </summary>
        private ITester _tester;

        /// <summary>
        /// Event created when the power meter events occur.
        /// </summary>
        private EventHandler<PowerMeterUpdateEventArgs> _powerMeterUpdate ;

        /// <summary>
        /// Holds the task to mange the CW test with the tester.
        /// </summary>
        private Task _testerTask;

        /// <summary>
        /// Holds the cancellation source to control the tester task.
        /// </summary>
        private CancellationTokenSource _testerTaskCancellation;

        /// <summary>
        /// Holds the signal to set if the timer has fired.
        /// </summary>
        private AutoResetEvent _testerTimerTimedOutEvent;

        /// <summary>
        /// Holds a flag if the tester is disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Gets the Log.
        /// </summary>
        /// <value>
        /// The log.
        /// </value>
        private ILog Log
        {
            get { return this._log; }
        }

        /// <summary>
        /// Initializes the tester control and starts reading the RF power.
        /// </summary>
        /// <param name="tester">
        /// The tester.
        /// </param>
        public TesterControl(ITester tester)
        {
            // An empty subscriber keeps the delegate non-null, so raising the event needs no null
            // check even with no listeners.
            this._powerMeterUpdate += delegate {} ;
                        this._log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            
            tester.SetRfMode(RfMode.TxCw);

            tester.Default();
            
            this._testerTimerTimedOutEvent = new AutoResetEvent(false);

            this._testerTaskCancellation = new CancellationTokenSource();

            // Assigned before the loop starts, since every tick reads it.
            this._tester = tester;

            // Started last, because the loop reads the tester, the event and the cancellation
            // source.
            this._testerTask = this.TesterAsyncEventLoop();
       }

        /// <summary>
        /// Disposes the tester controller.
        /// </summary>
        public void Dispose()
        {
            // Only the first call gets past this check and cancels the loop; later calls return at
            // once.
            lock (this)
            {
                if (this._isDisposed)
                {
                    return;
                }

                this._isDisposed = true;
            }

            this._testerTaskCancellation.Cancel();
            // Waits at most 50 ms, so Dispose can return while the loop is still finishing.
            this._testerTask.Wait(50);
        }

        /// <summary>
        /// Register the notification for the power meter updated.
        /// </summary>
        public event EventHandler<PowerMeterUpdateEventArgs> PowerMeterUpdate
        {
            add
            {
                this._powerMeterUpdate += value;
            }

            remove
            {
                this._powerMeterUpdate -= value;
            }
        }

        /// <summary>
        /// Throws if the tester is disposed.
        /// </summary>
        private void ThrowCheckIsDisposed()
        {
            if (this._isDisposed)
            {
                throw new ObjectDisposedException("Tester is disposed.");
            }
        }

        /// <summary>
        /// Sets the tester timer.
        /// </summary>
        private void SetTesterTimerTimedOutStopEvent(object state)
        {
            // Ticks that arrive while a reading is still running collapse into one, since the
            // AutoResetEvent holds at most one signal.
            this._testerTimerTimedOutEvent.Set();
        }

        /// <summary>
        /// Tester loop listening for events, that is running in a task.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/>.
        /// </returns>
        private Task TesterAsyncEventLoop()
        {
            return Task.Factory.StartNew(
              async delegate
              {
                  Timer timer = null;
                  try
                  {
                      timer = new Timer(this.SetTesterTimerTimedOutStopEvent);
                      // The first reading comes after 1 ms, then one every 250 ms.
                      timer.Change(1, TestInterval);
                      
                      // Cancellation comes first because WaitAny returns the lowest index when
                      // several handles are signalled, so a stop request wins over a pending tick.
                      var waitHandles = new WaitHandle[] { this._testerTaskCancellation.Token.WaitHandle, this._testerTimerTimedOutEvent };
                      
                      while (true)
                      {
                          var handleNumber = WaitHandle.WaitAny(waitHandles);
                          if (handleNumber < 0 || handleNumber >= waitHandles.Length)
                          {
                              continue;
                          }

                          if (waitHandles[handleNumber] == this._testerTaskCancellation.Token.WaitHandle)
                          {
                              // Throwing here is how the loop ends; the exception is caught below
                              // and ignored.
                              this._testerTaskCancellation.Token.ThrowIfCancellationRequested();
                          }
                          else if (waitHandles[handleNumber] == this._testerTimerTimedOutEvent)
                          {
                              // A failed reading is logged and skipped, and the loop carries on
                              // with the next tick.
                              try
                              {
                                  // The raw reading is halved, for example -130 gives -65 dBm.
                                  var rssi = (decimal)this._tester.ReadRfPower() / 2M;
                                  EventHelper.TriggerEvent(this._powerMeterUpdate, this, new PowerMeterUpdateEventArgs(rssi));
                                  this.Log.Info(string.Format("RSSI: {0} dBm", rssi));
                              }
                              catch (Exception e)
                              {
                                  this.Log.Warn("Could not read RSSI.", e);
                              }
                          }
                      }
                  }
                  catch (OperationCanceledException)
                  {
                  }
                  catch (ObjectDisposedException)
                  {
                  }
                  catch (AggregateException)
                  {
                  }
                  catch (Exception e)
                  {
                      // Any other exception ends the loop for good, so it is logged as fatal.
                      this.Log.Fatal(this + " threw exception.", e); 
                  }
                  finally
                  {
                      // The timer is disposed however the loop ends, so it stops signalling.
                      if (timer != null)
                      {
                          timer.Dispose();
                      }
                  }
              }, TaskCreationOptions.LongRunning);
        }
    }
}
