/*
 * Wraps bytes received from a serial connection for event handlers. The constructor stores its own
 * copy of the given slice, so later writes to the caller's array do not change it.
 */
namespace Talralor.DotNETLibrary.Communication.SerialConnection.Driver
{
   using System;



   public class DataReceivedEventArgs : EventArgs
   {
      #region Private Fields

      private readonly byte[] buffer;
      private readonly int    count;
      private readonly int    offset;
      #endregion Private Fields



      #region Public Properties

      public byte[] Buffer { get { return buffer; } }
      public int    Count  { get { return count; } }
      public int    Offset { get { return offset; } }
      #endregion Public Properties



      #region Public Constructors

      public DataReceivedEventArgs(byte[] buffer, int offset, int count)
      {
         // Array.Copy throws if buffer is null or offset plus count runs past its end.
         this.buffer = new byte[count];
         Array.Copy(buffer, offset, this.buffer, 0, count);

         // Offset is always zero because the copy starts at index 0.
         this.offset = 0;
         this.count  = count;
      }
      #endregion Public Constructors

   }
}
