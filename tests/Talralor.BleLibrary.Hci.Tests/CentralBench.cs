using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using HciController;
using Talralor.BleLibrary.Hci.Local;
using Talralor.Bluetooth.Hci.Uart;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.Hci.Tests
{
    /// <summary>
    /// The HCI back end's Central over TransportUart over the virtual controller and its simulated
    /// peripheral, as a program joins them. It records the messages the stack logs.
    /// </summary>
    internal sealed class CentralBench : IDisposable
    {
        private readonly List<string> messages = new List<string>();

        public CentralBench()
        {
            LogManager.LogWritten += OnLogWritten;
            Controller = new VirtualController();
            Central = new Central(new TransportUart(Controller, "test"), null);
        }

        public VirtualController Controller { get; }

        public Central Central { get; }

        /// <summary>
        /// Whether the HCI stack has logged that its licence check refused to deliver events.
        /// </summary>
        public bool EventsRefused
        {
            get { lock (messages) return messages.Any(m => m.Contains("evaluation time")); }
        }

        public static bool Until(Func<bool> condition, int timeoutMs = 2000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        private void OnLogWritten(object sender, LogWrittenEventArgs e)
        {
            lock (messages) messages.Add(e.Entry.Message?.ToString() ?? "");
        }

        public void Dispose()
        {
            Central.Dispose();
            Controller.Dispose();
            LogManager.LogWritten -= OnLogWritten;
        }
    }
}
