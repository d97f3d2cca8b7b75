/*
 * Applies attenuation values to an ITester from one dedicated background thread, so callers never
 * block on the device. SetAttenuation stores the newest value under a lock and signals an
 * auto-reset event. The worker loop wakes, reads that value, sends it to the tester and logs the
 * outcome. Dispose cancels the token source, which the loop also waits on, then waits a bounded
 * time for the worker to finish.
 */
using Talralor.Bluetooth.Connectivity.Testing;
using Talralor.DotNETLibrary.Log;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Applications.Shared.Model.Attenuator
{
    public class TesterControl : IDisposable
    {
        #region Log

        private readonly ILog Log = LogManager.GetLogger("TesterControl");

        #endregion Log

        #region TesterControl

        private ITester m_Tester;
        private Task m_Task;
        private CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// Auto-reset, so several SetAttenuation calls made before the worker wakes collapse into
        /// one wake-up, which applies only the latest stored value.
        /// </summary>
        private AutoResetEvent m_AutoResetEvent;
        private decimal m_AttenuationToSet;
        private bool m_Disposed;

        public TesterControl(ITester tester)
        {
            m_Tester = tester;

            m_CancellationTokenSource = new CancellationTokenSource();
            m_AutoResetEvent = new AutoResetEvent(false);
            // Started at construction with LongRunning so the loop gets its own thread. RunTask
            // contains no await, so the returned task completes only when the loop exits.
            m_Task = Task.Factory.StartNew(RunTask, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public void Dispose()
        {
            lock (this)
            {
                // A second Dispose returns here without cancelling or waiting again.
                if (m_Disposed)
                {
                    return;
                }

                m_Disposed = true;
            }

            m_CancellationTokenSource.Cancel();
            // Waits at most 4000 ms, so Dispose returns even if the worker is still inside a
            // tester call.
            m_Task.Wait(4000);
        }

        public void SetAttenuation(decimal attenuation)
        {
            lock (this)
            {
                m_AttenuationToSet = attenuation;
            }

            m_AutoResetEvent.Set();
        }

        private async Task RunTask()
        {
            try
            {
                const int STWIRE_SCALE = 1000;

                WaitHandle[] waitHandles = new[] { m_CancellationTokenSource.Token.WaitHandle, m_AutoResetEvent };
                while (true)
                {
                    // WaitAny reports the lowest signalled index, so cancellation at index 0 wins
                    // over a pending attenuation request.
                    int index = WaitHandle.WaitAny(waitHandles);
                    if (index >= 0 && index < waitHandles.Length)
                    {
                        WaitHandle waitHandle = waitHandles[index];
                        if (waitHandle == m_CancellationTokenSource.Token.WaitHandle)
                        {
                            m_CancellationTokenSource.Token.ThrowIfCancellationRequested();
                            break;
                        }
                        else if (waitHandles[index] == m_AutoResetEvent)
                        {
                            decimal attenuation;
                            lock (this)
                            {
                                attenuation = m_AttenuationToSet;
                            }

                            try
                            {
                                int attenuationActual;
                                // Example: 12.5 becomes 12500, and digits past the third decimal
                                // are truncated. A value outside int range throws
                                // OverflowException, which the catch below logs as a warning while
                                // the loop keeps running.
                                m_Tester.SetRfAttenuation((int)(attenuation * STWIRE_SCALE), out attenuationActual);
                                if (attenuationActual != 0)
                                {
                                    // A nonzero actual value is scaled back, so 250 is logged as
                                    // -0.25 dB.
                                    Log.Info(string.Format("Attenuation set to {0}:  -{1} dB incurred", attenuation, (decimal)attenuationActual / STWIRE_SCALE));
                                }
                                else
                                {
                                    Log.Info(string.Format("Attenuation set to {0}", attenuation));
                                }
                            }
                            catch (Exception exc)
                            {
                                Log.Warn("Failed to set attenuation", exc);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            catch (ObjectDisposedException)
            {
                // at shutdown still running code might use a disposed object
            }
            catch (AggregateException)
            {
                // ignored
            }
            catch (Exception exc)
            {
                Log.Fatal(this.ToString() + " engine crashed", exc);
            }
        }

        #endregion TesterControl
    }
}
