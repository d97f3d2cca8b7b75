/*
 * Byte list used as the encoding buffer. Its Add overloads append each value type in its wire
 * form: bool as 01 or 00, ushort and uint little-endian, and arrays, blocks and encodables as
 * their raw bytes. Collection initializers use these overloads too.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
   #region External classes
   using System.Collections.Generic;
   using Talralor.DotNETLibrary.Utility;
   #endregion

   #region Library definitions
   public class DataBlock : List<byte>
   {
      #region Private constants
      private const byte CONST_TRUE = 0x01;
      private const byte CONST_FALSE = 0x00;
      #endregion

      #region Public methods
      public void Add(DataBlock block)
      {
         this.AddRange(block);
      }

      public void Add(bool value)
      {
         this.Add(value ? CONST_TRUE : CONST_FALSE);
      }

      public void Add(byte value)
      {
         base.Add(value);
      }

      /// <summary>
      /// For example, 0x1234 appends 34 12, and a uint 0x12345678 appends 78 56 34 12.
      /// </summary>
      public void Add(ushort value)
      {
         byte[] buffer = new byte[2];
         BufferAccess.WriteUInt16LittleEndian(value, buffer, 0);
         this.AddRange(buffer);
      }

      public void Add(uint value)
      {
         byte[] buffer = new byte[4];
         BufferAccess.WriteUInt32LittleEndian(value, buffer, 0);
         this.AddRange(buffer);
      }

      public void Add(byte[] array)
      {
         this.AddRange(array);
      }

      public void Add(IEncodable encodable)
      {
         this.AddRange(encodable.Encode());
      }

      /// <summary>
      /// Writes a presence byte: 01 followed by the encoding, or a lone 00 for null, so a reader
      /// can tell an absent value apart.
      /// </summary>
      public void AddConditional(IEncodable encodable)
      {
         this.Add(encodable == null ? (byte) 0x00 : (byte) 0x01);
         if (encodable == null)
         {
            return;
         }
         this.Add(encodable.Encode());
      }
      #endregion
   }
   #endregion
}
