/*
 * Declares a serial link that sends a slice of a byte array and raises events for bytes received
 * and transmitted. It also has settable timeout and propagation-delay values with no units given.
 */
namespace Talralor.DotNETLibrary.Communication.SerialConnection.Driver
{
   using System;



   public interface IConnection
   {
      #region Public Events

      event EventHandler<DataReceivedEventArgs> DataReceived;
      event EventHandler<DataTransmitedEventArgs> DataTransmited;
      #endregion Public Events



      #region Public Properties

      int TransmitTimeout { get; set; }

      int PropagationDelay { get; set; }
      #endregion Public Properties



      #region Public Methods

      void TransmitData(byte[] buffer, int offset, int count);
      #endregion Public Methods

   }
}
