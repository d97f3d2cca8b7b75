/*
 * Carries the caller's Frame, which TransportHdlc raises after handing it to the HDLC protocol.
 */
using System;

namespace Talralor.Bluetooth.Connectivity.Transport
{
    public class FrameTransmittedEventArgs : EventArgs
    {
        private readonly Frame _frame;

        public Frame Frame => _frame;

        public FrameTransmittedEventArgs(Frame frame)
        {
            _frame = frame;
        }
    }
}
