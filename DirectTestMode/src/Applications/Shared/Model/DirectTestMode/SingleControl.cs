/*
 * Drives one Direct Test Mode device from a single long-running worker task. The public methods
 * only store their parameters in fields and then set one of six AutoResetEvents, and the worker
 * waits on all of them and handles one signal per pass, so every device call happens on the worker
 * thread. A receiver test repeats: a one-shot timer signals the end after the interval, the worker
 * reads the packet count, computes the packet error rate, raises TestResult and starts the next
 * receive cycle, until Stop is called. A transmitter test runs until Stop.
 */
using Talralor.Bluetooth.DirectTestMode;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Applications.Shared.Model.DirectTestMode
{
  /// <summary>
  /// This class controls a single BTLE device for DirectTestMode.
  /// </summary>
  public class SingleControl : IDisposable
  {
    /// <summary>
    /// Gets the <see cref="IDevice"/> controlled by this instance
    /// </summary>
    public IDevice Device
    {
      get { return device; }
    }

    private readonly IDevice device;
    private Task workerTask;
    /// <summary>
    /// Each AutoResetEvent wakes the worker once and then clears itself, so several Set calls made
    /// before the worker wakes are handled as one.
    /// </summary>
    private AutoResetEvent startRxEvent;
    private AutoResetEvent testEndEvent;
    private AutoResetEvent startTxEvent;
    private AutoResetEvent attenuationEvent;
    private AutoResetEvent stopEvent;
    private AutoResetEvent disposeEvent;
    /// <summary>
    /// Computed once in the constructor; when false, attenuation values are stored but never sent
    /// to the device.
    /// </summary>
    private bool hasAttenuation;
    /// <summary>
    /// Milliseconds; used as the timer due time and also passed to the packet error rate
    /// calculation.
    /// </summary>
    private int testInterval;
    private int testChannel;
    private int testLength;
    private BitPattern testPattern;
    private Phy testPhy;
    /// <summary>
    /// Null leaves the device's transmit power unchanged when a transmitter test starts.
    /// </summary>
    private int? testTxPower;
    private decimal attenuation;
    /// <summary>
    /// One-shot timer for the current receive cycle; replaced on each cycle and cleared by Stop.
    /// </summary>
    private Timer testEndTimer;
    private ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType?.Name);

    /// <summary>
    /// Gets or sets the attenuation
    /// </summary>
    public decimal Attenuation
    {
      get
      {
        return attenuation;
      }
      set
      {
        attenuation = value;
        // The value is stored before the signal so the worker applies the new value; it is also
        // reapplied at every test start.
        attenuationEvent.Set();
      }
    }

    /// <summary>
    /// Event reports a test result.
    /// </summary>
    /// <remarks>
    /// Only available when the interface is used for RX only
    /// </remarks>
    public event EventHandler<TestResultEventArgs> TestResult = delegate { };

    /// <summary>
    /// Create a new instance.
    /// </summary>
    /// <param name="device">The <see cref="IDevice"/> used by this instance.</param>
    public SingleControl(IDevice device)
    {
      this.device = device;

      attenuationEvent = new AutoResetEvent(false);
      stopEvent = new AutoResetEvent(false);
      startTxEvent = new AutoResetEvent(false);
      testEndEvent = new AutoResetEvent(false);
      disposeEvent = new AutoResetEvent(false);
      hasAttenuation = (Device is IDeviceAttenuation);
      startRxEvent = new AutoResetEvent(false);
      // The worker starts at once and first resets the device. It is created as LongRunning
      // because WaitAny blocks its thread indefinitely.
      workerTask = Task.Factory.StartNew(RunAsync, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

    /// <summary>
    /// Start TX.
    /// </summary>
    /// <param name="channel"><see cref="IDevice.TransmitterTest(int, int, BitPattern, Phy)"/></param>
    /// <param name="length"><see cref="IDevice.TransmitterTest(int, int, BitPattern, Phy)"/></param>
    /// <param name="pattern"><see cref="IDevice.TransmitterTest(int, int, BitPattern, Phy)"/></param>
    /// <param name="phy"><see cref="IDevice.TransmitterTest(int, int, BitPattern, Phy)"/></param>
    /// <param name="txPower">dBm value to be set, if not null</param>
    public void StartTx(int channel, int length, BitPattern pattern, Phy phy, int? txPower)
    {
      testChannel = channel;
      testLength = length;
      testPattern = pattern;
      testPhy = phy;
      // All parameters are written before the event is set, because the worker reads the fields
      // only after it wakes.
      testTxPower = txPower;
      startTxEvent.Set();
    }

    /// <summary>
    /// Start RX.
    /// </summary>
    /// <param name="channel"><see cref="IDevice.ReceiverTest(int, int, BitPattern, Phy)"/></param>
    /// <param name="length"><see cref="IDevice.ReceiverTest(int, int, BitPattern, Phy)"/></param>
    /// <param name="pattern"><see cref="IDevice.ReceiverTest(int, int, BitPattern, Phy)"/></param>
    /// <param name="phy"><see cref="IDevice.ReceiverTest(int, int, BitPattern, Phy)"/></param>
    /// <param name="interval">The TestEnd is executed after the given amount of miliseconds By calling <see cref="IDevice.TestEnd()"/></param>
    public void StartRx(int channel, int length, BitPattern pattern, Phy phy, int interval)
    {
      testChannel = channel;
      testLength = length;
      testPattern = pattern;
      testPhy = phy;
      // With an interval of -1 the timer never fires, so the receive test runs until Stop without
      // producing results.
      testInterval = interval;
      startRxEvent.Set();
    }

    /// <summary>
    /// Stop the test.
    /// </summary>
    public void Stop()
    {
      stopEvent.Set();
    }

    public void Dispose()
    {
      // Only signals the worker to leave its loop; it does not wait for the worker to finish.
      disposeEvent.Set();
      workerTask = null;
    }

    private void OnTestEndTimer(object state)
    {
      // Runs on a thread-pool thread and only signals the worker, so TestEnd and the restart still
      // happen on the worker thread.
      testEndEvent.Set();
    }

    private async Task RunAsync()
    {
      try
      {
        // If the reset throws, the outer handlers end the worker and no later command is
        // processed.
        Device.Reset();
        log.Info("Reset - ok");

        bool exit = false;
        // The order matters: when several handles are signalled, WaitAny returns the lowest index.
        // Stop and dispose therefore win over a pending start, and test end wins over an
        // attenuation change.
        WaitHandle[] handles = new WaitHandle[6];
        handles[0] = stopEvent;
        handles[1] = disposeEvent;
        handles[2] = startTxEvent;
        handles[3] = startRxEvent;
        handles[4] = testEndEvent;
        handles[5] = attenuationEvent;
        WaitHandle[] waitHandles = handles;

        do
        {
          int index = WaitHandle.WaitAny(waitHandles);
          // Without a timeout WaitAny returns a handle index; the range check only guards against
          // any other value.
          if (index >= 0 && index < waitHandles.Length)
          {
            if (waitHandles[index] == disposeEvent)
            {
              // The loop ends after this pass; signals that are still pending are ignored.
              exit = true;
            }
            else if (waitHandles[index] == startRxEvent)
            {
              try
              {
                StringBuilder message = new StringBuilder();
                message.Append(string.Format("TestRx (Channel: {0}, Length: {1}, Pattern: {2}, Phy: {3}", testChannel, testLength, testPattern, testPhy));
                if (hasAttenuation)
                {
                  // Measured starts at 0, and a nonzero value after the call is treated as a
                  // reading reported by the device and logged.
                  decimal measured = 0;
                  (Device as IDeviceAttenuation).SetAttenuation(Attenuation, ref measured);
                  message.Append(string.Format(", Attenuation: {0} dBm", Attenuation));
                  if (measured != 0)
                  {
                    message.Append(string.Format(", measured: {0} dBm", measured));
                  }
                }
                log.Info(message.ToString());

                testEndTimer?.Dispose();
                // The timer is created before the receive test starts, so the interval counts from
                // here. If ReceiverTest throws, the timer still fires and the test end branch
                // runs.
                testEndTimer = new Timer(OnTestEndTimer, null, testInterval, 0);
                Device.ReceiverTest(testChannel, testLength, testPattern, testPhy);
              }
              catch (Exception ex)
              {
                log.Warn("TestRx - nok", ex);
              }
            }
            else if (waitHandles[index] == testEndEvent)
            {
              try
              {
                // The number of packets received in this cycle. PacketErrorRate combines it with
                // the interval, length and PHY.
                int received = Device.TestEnd();
                var packetErrorRate = PacketErrorRate.Calculate(testInterval, testLength, received, testPhy);
                log.Info(string.Format("Testend - ok (Received: {0}, PER: {1})", received, packetErrorRate));
                EventHelper.TriggerEvent(TestResult, this, new TestResultEventArgs(testInterval, received, packetErrorRate));
                // The timer is re-armed and reception restarted, so a result is reported every
                // interval until Stop or a new start.
                testEndTimer?.Dispose();
                testEndTimer = new Timer(OnTestEndTimer, null, testInterval, 0);
                Device.ReceiverTest(testChannel, testLength, testPattern, testPhy);
              }
              catch (Exception ex)
              {
                log.Warn("Testend - nok", ex);
              }
            }
            else if (waitHandles[index] == startTxEvent)
            {
              try
              {
                StringBuilder message = new StringBuilder();
                message.Append(string.Format("TestTx (Channel: {0}, Length: {1}, Pattern: {2}, Phy: {3}", testChannel, testLength, testPattern, testPhy));

                if (testTxPower != null)
                {
                  (Device as IDeviceTxPower)?.SetTxPower(testTxPower.Value);
                  message.Append(string.Format(", TxPower: {0} dBm", testTxPower.Value));
                }

                if (hasAttenuation)
                {
                  decimal measured = 0;
                  (Device as IDeviceAttenuation).SetAttenuation(Attenuation, ref measured);
                  message.Append(string.Format(", Attenuation: {0} dBm", Attenuation));
                  if (measured != 0)
                  {
                    message.Append(string.Format(", measured: {0} dBm", measured));
                  }
                }
                log.Info(message.ToString());

                // No timer is started for transmit; the test runs until a stop signal.
                Device.TransmitterTest(testChannel, testLength, testPattern, testPhy);
              }
              catch (Exception ex)
              {
                log.Warn("TestTx - nok", ex);
              }
            }
            else if (waitHandles[index] == stopEvent)
            {
              try
              {
                // The count returned here is discarded and no TestResult is raised.
                Device.TestEnd();
                log.Info("TestEnd - ok");

                testEndTimer?.Dispose();
                testEndTimer = null;
                // Clears a test end signal that may already be pending from the timer, so the
                // receive cycle is not restarted after the stop.
                testEndEvent.Reset();
              }
              catch (Exception ex)
              {
                log.Warn("TestEnd - nok", ex);
              }
            }
            else if (waitHandles[index] == attenuationEvent)
            {
              // On devices without attenuation support, the signal is consumed and nothing else
              // happens.
              if (hasAttenuation)
              {
                try
                {
                  decimal measured = 0;
                  (Device as IDeviceAttenuation).SetAttenuation(Attenuation, ref measured);
                  if (measured == 0)
                  {
                    log.Info(string.Format("Attenuation - ok ({0} dBm)", Attenuation));
                  }
                  else
                  {
                    log.Info(string.Format("Attenuation - ok ({0} dbm, measured: {1} dBm)", Attenuation, measured));
                  }
                }
                catch (Exception ex)
                {
                  log.Warn("Attenuation - nok", ex);
                }
              }
            }
          }
        } while (!exit);
      }
      catch (ObjectDisposedException)
      {
      }
      catch (AggregateException)
      {
      }
      catch (Exception ex)
      {
        log.Fatal(ToString() + " - execution aborted", ex);
      }
    }
  }
}
