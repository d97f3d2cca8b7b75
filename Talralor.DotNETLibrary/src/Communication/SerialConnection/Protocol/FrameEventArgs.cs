/*
 * Event argument types that each carry one frame of any type, one for a received frame and one for
 * a transmitted frame, fixed at construction.
 */
using System;

namespace Talralor.DotNETLibrary.Communication.SerialConnection.Protocol
{
    public class FrameReceivedEventArgs<TFrame> : EventArgs
    {
        public TFrame Frame { get; private set; }

        public FrameReceivedEventArgs(TFrame frame)
        {
            this.Frame = frame;
        }
    }

    public class FrameTransmitedEventArgs<TFrame> : EventArgs
    {
        public TFrame Frame { get; private set; }

        public FrameTransmitedEventArgs(TFrame frame)
        {
            this.Frame = frame;
        }
    }
}
