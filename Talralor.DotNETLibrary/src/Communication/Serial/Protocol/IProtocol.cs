/*
 * Generic frame protocol: TransmitFrame sends a TFrame, events report frames received and
 * transmitted, and Suspend and Resume toggle the Suspended state.
 */
using System;
using Talralor.DotNETLibrary.Log;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol
{
    public interface IProtocol<TFrame> : IDisposable
        where TFrame : IFrame
    {
        event EventHandler<FrameReceivedEventArgs<TFrame>> FrameReceived;
        event EventHandler<FrameTransmittedEventArgs<TFrame>> FrameTransmitted;

        int MaxFrameSize { get; }

        bool Suspended { get; }
        ILog Log { get; }

        void Resume();
        void Suspend();
        void TransmitFrame(TFrame frame);
    }
}
