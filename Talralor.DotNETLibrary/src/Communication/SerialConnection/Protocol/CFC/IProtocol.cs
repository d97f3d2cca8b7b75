/*
 * Declares a frame-level protocol for a frame type that implements IFrame. It sends frames, raises
 * events for frames received or transmitted, reports its maximum frame size, can be suspended and
 * resumed, and is disposable.
 */
namespace Talralor.DotNETLibrary.Communication.SerialConnection.Protocol.CFC
{
   using System;



   public interface IProtocol<TFrame> : IDisposable where TFrame : IFrame
   {
      #region Public Events

      event EventHandler<FrameReceivedEventArgs<TFrame>> FrameReceived;
      event EventHandler<FrameTransmitedEventArgs<TFrame>> FrameTransmited;
      #endregion Public Events



      #region Public Properties

      int MaxFrameSize { get; }
      bool Suspended { get; }
      #endregion Public Properties



      #region Public Methods

      void Resume();
      void Suspend();
      void TransmitFrame(TFrame frame);
      #endregion Public Methods

   }
}
