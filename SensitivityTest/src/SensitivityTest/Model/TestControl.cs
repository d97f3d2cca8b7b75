/*
 * Drives a queue of radio test setups between an attenuated on-target tester and a device under
 * test on a background control loop. Start expands channels and attenuation levels into setups and
 * signals the loop. For each setup the loop applies it, waits for a timer to signal the end, turns
 * the received packet count into a packet error rate and raises TestUpdate, then applies the next.
 * When the queue is empty or Stop is signalled, both devices are reset and TestComplete is raised,
 * while Dispose ends the loop. The loop and the timer callback share the queue, currentSetup and
 * four auto-reset events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using App.EmbeddedResources;
using Talralor.Bluetooth.DirectTestMode;
using Talralor.DotNETLibrary.Log;

namespace SensitivityTest.Model
{
    public class TestControl : IDisposable
    {
        /// <summary>
        /// ApplySetup casts the tester to IDeviceAttenuation; if the tester lacks that interface,
        /// every setup fails there, and the control loop logs the failure and moves on.
        /// </summary>
        private readonly IDevice tester;
        private readonly IDevice dut;
        /// <summary>
        /// On-target Tester
        /// </summary>
        public IDevice Tester
        {
            get { return tester; }
        }

        /// <summary>
        /// Device-under-test
        /// </summary>
        public IDevice Dut
        {
            get { return dut; }
        }

        /// <summary>
        /// Thin wrappers that send test commands to the tester; ApplySetup and EvaluateTest drive
        /// the tester through them but call the DUT directly.
        /// </summary>
        public void TesterTxTest(int channel, int length, BitPattern pattern, Phy phy)
        {
            Tester.TransmitterTest(channel, length, pattern, phy);
        }

        public void TesterRxTest(int channel, int length, BitPattern pattern, Phy phy)
        {
            Tester.ReceiverTest(channel, length, pattern, phy);
        }

        public void TesterResetTest()
        {
            Tester.Reset();
        }

        /// <summary>
        /// The TestEnd result is narrowed to 16 bits; when the tester is receiving, EvaluateTest
        /// uses this value as the received packet count.
        /// </summary>
        public UInt16 TesterEndTest()
        {
            return (UInt16)Tester.TestEnd();
        }

        private Task controlLoopTask; // Test loop task
        private AutoResetEvent startEvent; // StartEvent signals when to start tests
        private AutoResetEvent testEndEvent; // TestEndEvent signals when a test has ended
        private AutoResetEvent stopEvent; // StopEvent signals when to stop test loop
        private AutoResetEvent disposeEvent; // DisposeEvent signals when terminate thread
        private Queue<TestSetup> setupQueue; // Queue with test setups
        /// <summary>
        /// Set by ApplySetup and cleared by EvaluateTest, ResetTests or a failed setup; ApplySetup
        /// throws while it is still set, so only one test is in progress at a time.
        /// </summary>
        private TestSetup currentSetup; // Test setup currently in progress

        /// <summary>
        /// Each ApplySetup disposes the previous timer before creating a new one; ResetTests
        /// disposes it and sets it to null.
        /// </summary>
        private Timer testTimer; // Triggers TestEndEvent at end of test

        /// <summary>
        /// The empty default handlers keep both events non-null, so they can be raised without a
        /// null check.
        /// </summary>
        public event EventHandler<TestUpdateEventArgs> TestUpdate = (sender, e) => { };
        public event EventHandler<TestCompleteEventArgs> TestComplete = (sender, e) => { };

        private ILog log;

        /// <summary>
        /// Runs the tests between the on-target tester and the device under test on its own control loop.
        /// </summary>
        /// <param name="tester">On-target tester; its attenuation is set for each test</param>
        /// <param name="dut">Device under test</param>
        public TestControl(IDevice tester, IDevice dut)
        {
            this.tester = tester;
            this.dut = dut;

            log = LogManager.GetLogger(GetType().Name);
            setupQueue = new Queue<TestSetup>();
            startEvent = new AutoResetEvent(false);
            testEndEvent = new AutoResetEvent(false);
            stopEvent = new AutoResetEvent(false);
            disposeEvent = new AutoResetEvent(false);
            // The loop blocks in WaitAny for its whole lifetime, so it gets its own thread.
            controlLoopTask = Task.Factory.StartNew(ControlLoop, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Start automated tests for a span of channels, attenuation levels and directions
        /// </summary>
        /// <param name="channelStart">First channel</param>
        /// <param name="channelEnd">Last channel</param>
        /// <param name="attenuationStart">First attenuation level</param>
        /// <param name="attenuationEnd">Last attenuation level</param>
        /// <param name="attenuationStep">Attenuation step</param>
        /// <param name="direction">Direction of the tests, both directions run the Tx tests first</param>
        public void Start(int channelStart, int channelEnd, int length, BitPattern pattern, Phy phy, 
            decimal attenuationStart, decimal attenuationEnd, decimal attenuationStep, Direction direction, int duration)
        {
            // Every attenuation level for a channel is queued before the next channel, and with
            // Both all Tx setups come before all Rx setups; channels 0 to 2 with attenuation 0 to
            // 10 in steps of 5 give 3 × 3 = 9 setups per direction, 18 for Both.
            if (direction == Direction.Both || direction == Direction.Tx)
            {
                for (int ch = channelStart; ch <= channelEnd; ch++)
                {
                    // attenuationStep must be positive for this loop to end; decimal arithmetic
                    // reaches an end value such as 10.0 exactly with steps like 0.5, so the last
                    // level is included.
                    for (decimal atten = attenuationStart; atten <= attenuationEnd; atten += attenuationStep)
                        setupQueue.Enqueue(new TestSetup(Direction.Tx, ch, length, pattern, phy, atten, duration));
                }
            }
            if (direction == Direction.Both || direction == Direction.Rx)
            {
                for (int ch = channelStart; ch <= channelEnd; ch++)
                {
                    for (decimal atten = attenuationStart; atten <= attenuationEnd; atten += attenuationStep)
                        setupQueue.Enqueue(new TestSetup(Direction.Rx, ch, length, pattern, phy, atten, duration));
                }
            }
            // Wakes the control loop, which dequeues and applies the first setup.
            startEvent.Set();
        }

        public void Stop()
        {
            stopEvent.Set();
        }

        public void Dispose()
        {
            // Makes the control loop leave its wait loop; the devices are not reset on this path.
            disposeEvent.Set();
            controlLoopTask = null;
        }

        private void OnTestTimer(object state)
        {
            // Runs on a timer thread and only signals; the evaluation itself happens on the
            // control loop.
            testEndEvent.Set();
        }

        private async Task ApplySetup(TestSetup setup)
        {
            if (currentSetup != null) throw new Exception(ResourceLookup.GetString(37289));
            currentSetup = setup;

            log.Info(string.Format(ResourceLookup.GetString(37349), setup));

            // Stops the previous test's timer before this setup gets its own.
            testTimer?.Dispose();

            // Both sides are reset before the attenuation and test commands, so neither is left in
            // the previous test mode.
            TesterResetTest();
            Dut.Reset();

            // SetAttenuation reports a value back through this ref argument; a non-zero value is
            // logged with the requested level, otherwise only the requested level is logged.
            decimal attenuation = 0;
            (Tester as IDeviceAttenuation).SetAttenuation(setup.Attenuation, ref attenuation);

            if (attenuation != 0)
                log.Info(string.Format(ResourceLookup.GetString(37324), setup.Attenuation, attenuation));
            else
                log.Info(string.Format(ResourceLookup.GetString(37129), setup.Attenuation));

            // On target device to transmit
            if (setup.Direction == Direction.Rx)
                TesterTxTest(setup.Channel, setup.Length, setup.Pattern, setup.Phy);
            else
                Dut.TransmitterTest(setup.Channel, setup.Length, setup.Pattern, setup.Phy);

            // After this pause the receiving side is started and the timer fires first after
            // Duration milliseconds, then again every Duration milliseconds, until the next
            // ApplySetup or ResetTests disposes it.
            await Task.Delay(100);

            // Give device time to start transmit
            testTimer = new Timer(OnTestTimer, null, setup.Duration, setup.Duration);

            // On target device to listen
            if (setup.Direction == Direction.Rx)
                Dut.ReceiverTest(setup.Channel, setup.Length, setup.Pattern, setup.Phy);
            else
                TesterRxTest(setup.Channel, setup.Length, setup.Pattern, setup.Phy);
        }

        private void EvaluateTest()
        {
            // Returns without action when no test is in progress, for example when a timer tick
            // arrives after a failed setup.
            TestSetup setup = currentSetup;

            if (setup == null)
                return;

            Direction direction = currentSetup.Direction;

            int received;
            // The count comes from the receiving side (the DUT for Rx, the tester for Tx), and the
            // transmitting side is ended as well so both leave test mode.
            if (direction == Direction.Rx)
            {
                received = Dut.TestEnd();
                TesterEndTest();
            }
            else
            {
                received = TesterEndTest();
                Dut.TestEnd();
            }

            // Calculate packet error rate
            double packetErrorRate = PacketErrorRate.Calculate(currentSetup.Duration, currentSetup.Length, received, currentSetup.Phy);

            log.Info(string.Format("{0} - {1} packets received - packet error rate {2:0.00}%", currentSetup, received, packetErrorRate));

            Talralor.DotNETLibrary.Utility.EventHelper.TriggerEvent(TestUpdate, this, new TestUpdateEventArgs(currentSetup, received, packetErrorRate));

            // Cleared last, so the next ApplySetup is allowed to proceed.
            currentSetup = null;
        }

        /// <summary>
        /// Abandons the running test and the rest of the queue; resetting testEndEvent drops a
        /// timer tick already signalled, which would otherwise wake the loop into raising
        /// TestComplete a second time.
        /// </summary>
        private void ResetTests()
        {
            currentSetup = null;
            Dut.Reset();
            TesterResetTest();
            setupQueue.Clear();
            testTimer?.Dispose();
            testTimer = null;
            testEndEvent.Reset();
        }

        private async Task ControlLoop()
        {
            // ObjectDisposedException and AggregateException end the loop without logging, and any
            // other exception is logged as fatal and also ends it.
            try
            {
                bool loop = true;
                // WaitAny returns the lowest index among signalled handles, so stop and dispose
                // win over start and test-end when several are set at once.
                WaitHandle[] eventList = new WaitHandle[4];
                eventList[0] = stopEvent;
                eventList[1] = disposeEvent;
                eventList[2] = startEvent;
                eventList[3] = testEndEvent;

                while (loop)
                {
                    int index = WaitHandle.WaitAny(eventList);

                    if (index < 0 || index >= eventList.Length)
                    {
                        continue;
                    }

                    if (index == 1)
                    {
                        loop = false;
                    }
                    else if (index == 2 || index == 3)
                    {
                        // Start and test-end share this path: a test-end first evaluates the
                        // finished test, then either path applies the next setup or finishes the
                        // run.
                        if (index == 3)
                        {
                            try
                            {
                                EvaluateTest();
                            }
                            catch (Exception e)
                            {
                                log.Warn(ResourceLookup.GetString(37574), e);
                            }
                        }

                        if (setupQueue.Count > 0)
                        {
                            TestSetup setup = null;
                            lock (setupQueue)
                            {
                                setup = setupQueue.Dequeue();
                            }

                            // If a setup fails, currentSetup is cleared and startEvent is
                            // signalled again, so the loop goes on to the next setup instead of
                            // waiting for a timer that may not have been started.
                            try
                            {
                                await ApplySetup(setup);
                            }
                            catch (Exception e)
                            {
                                log.Warn(ResourceLookup.GetString(37418), e);
                                currentSetup = null;
                                startEvent.Set();
                            }
                        }
                        else
                        {
                            try
                            {
                                // The queue is empty, so the run is over; TestComplete is raised
                                // even if the reset throws.
                                ResetTests();
                            }
                            catch (Exception e)
                            {
                                log.Warn(ResourceLookup.GetString(37389), e);
                            }

                            Talralor.DotNETLibrary.Utility.EventHelper.TriggerEvent(TestComplete, this, new TestCompleteEventArgs());
                        }
                    }
                    else if (eventList[index] == stopEvent)
                    {
                        // A stop drops all remaining setups and the running test, then reports
                        // completion the same way a finished queue does.
                        log.Info(ResourceLookup.GetString(37483));

                        try
                        {
                            ResetTests();
                        }
                        catch (Exception e)
                        {
                            log.Warn(ResourceLookup.GetString(37389), e);
                        }

                        Talralor.DotNETLibrary.Utility.EventHelper.TriggerEvent(TestComplete, this, new TestCompleteEventArgs());
                    }
                }

                eventList = null;
            }
            catch (ObjectDisposedException)
            {
            }
            catch (AggregateException)
            {
            }
            catch (Exception e)
            {
                log.Fatal(ToString() + ResourceLookup.GetString(37494), e);
            }
        }
    }
}
