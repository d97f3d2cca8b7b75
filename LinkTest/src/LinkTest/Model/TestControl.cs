/*
 * Switches a peripheral between active and inactive modes on a dedicated background worker started
 * in the constructor. Start and Stop only signal auto-reset events, so callers return at once. The
 * worker blocks until the cancellation handle or one of the events is signaled, then sets
 * Peripheral.Mode and logs any failure as a warning. Dispose cancels the token, which ends the
 * worker loop.
 */
using Talralor.BleLibrary.Extension;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace LinkTest.Model
{
    public class TestControl : IDisposable
    {
        private readonly MyEnhancedPeripheral peripheral;
        private bool reconnect;
        private Task workerTask;
        private CancellationTokenSource cancellation;
        /// <summary>
        /// Auto-reset, so several Start calls made before the worker wakes collapse into one mode
        /// change.
        /// </summary>
        private readonly AutoResetEvent startEvent;
        private readonly AutoResetEvent stopEvent;
        public MyEnhancedPeripheral Peripheral => peripheral;
        public bool Reconnect { get => reconnect; set => reconnect = value; }
        private readonly Talralor.DotNETLibrary.Log.ILog log =
              Talralor.DotNETLibrary.Log.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType?.Name);

        public TestControl(MyEnhancedPeripheral peripheral)
        {
            this.peripheral = peripheral;
            Reconnect = true;
            startEvent = new AutoResetEvent(false);
            stopEvent = new AutoResetEvent(false);
            cancellation = new CancellationTokenSource();
            // LongRunning asks for a dedicated thread, because the loop blocks synchronously in
            // WaitAny.
            workerTask = Task.Factory.StartNew(RunAsync, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public void Start()
        {
            startEvent.Set();
        }
        public void Stop()
        {
            stopEvent.Set();
        }

        public void Dispose()
        {
            cancellation.Cancel();
            // Only cancellation stops the worker; clearing the field does not wait for it to
            // finish.
            workerTask = null;
        }

        private async Task RunAsync()
        {
            try
            {
                // Order matters: WaitAny returns the lowest signaled index, so cancellation beats
                // Stop, and Stop beats Start. If Stop and Start are both pending, Stop is handled
                // first and Start on the next pass, since only the returned event is reset.
                var waits = new WaitHandle[3];
                waits[0] = cancellation.Token.WaitHandle;
                waits[1] = stopEvent;
                waits[2] = startEvent;

                while (true)
                {
                    var idx = WaitHandle.WaitAny(waits);

                    if (idx < 0 || idx >= waits.Length)
                    {
                        continue;
                    }

                    if (waits[idx] == cancellation.Token.WaitHandle)
                    {
                        // The thrown OperationCanceledException matches neither of the first two
                        // catches, so it reaches the last one.
                        cancellation.Token.ThrowIfCancellationRequested();
                    }
                    else if (waits[idx] == startEvent)
                    {
                        try
                        {
                            Peripheral.Mode = PeripheralMode.Active;
                        }
                        catch (Exception e)
                        {
                            log.Warn("Problem starting mode ", e);
                        }
                    }
                    else if (waits[idx] == stopEvent)
                    {
                        try
                        {
                            Peripheral.Mode = PeripheralMode.Inactive;
                        }
                        catch (Exception e)
                        {
                            log.Warn("Problem starting mode ", e);
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (AggregateException)
            {
            }
            catch (Exception e)
            {
                // Reached both after Dispose's cancellation and after unexpected errors, so either
                // one ends the worker.
                log.Fatal(ToString() + " worker stopped", e);
            }
        }
    }
}
