/*
 * Declares an HDLC frame protocol with the same events and methods as the CFC interface, but
 * without the maximum frame size and Suspended properties.
 */
namespace Talralor.DotNETLibrary.Communication.SerialConnection.Protocol.HDLC
{
   using System;



   public interface IProtocol<TFrame> : IDisposable where TFrame : IFrame
   {
      #region Public Events

      event EventHandler<FrameReceivedEventArgs<TFrame>> FrameReceived;
      event EventHandler<FrameTransmitedEventArgs<TFrame>> FrameTransmited;
      #endregion Public Events



      #region Public Methods

      void Resume();
      void Suspend();
      void TransmitFrame(TFrame frame);
      #endregion Public Methods

   }
}
