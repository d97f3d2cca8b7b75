/*
 * Carries the softdevice or tester Frame that TransportHdlc unwrapped from a received HDLC frame.
 */
using System;

namespace Talralor.Bluetooth.Connectivity.Transport
{
    public class FrameReceivedEventArgs : EventArgs
    {
        private readonly Frame _frame;

        public Frame Frame => _frame;

        public FrameReceivedEventArgs(Frame frame)
        {
            _frame = frame;
        }
    }
}
