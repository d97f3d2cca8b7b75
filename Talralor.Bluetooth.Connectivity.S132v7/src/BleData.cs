namespace Talralor.Bluetooth.Connectivity.S132v7
{
   #region External classes
   using Talralor.DotNETLibrary.Utility;
   using System;
   using System.Linq;
   #endregion

   #region Library definitions
   /// <summary>
   /// To be used as second GATT-layer.
   /// 
   /// Data buffer to read or (in future implementation) to write data: 
   /// - On the central peripheral: 
   ///    Event data is always automatically transferred into memory allocated by user 
   ///    before an event is generated to let user process the data. 
   ///    No read request is necessary from the user. 
   ///    The memory allocated by user becomes free again after the event is handled. 
   /// </summary>
   public class BleData : IEncodable
   {
      private static Random random;

      /// <summary>
      /// ID of the data when exchanging datagrams with the BLE SoftDevice
      /// </summary>
      public uint DataId { get; set; }

      /// <summary>
      /// Contains the actual data
      /// </summary>
      public byte[] Data { get; set; }

      /// <summary>
      /// Holds the length of the attribute data/ value. 
      /// This value is only meaningful for a remote write request, but always valid. 
      /// In all other attribute data requests the user must supply a buffer large enough in order to use this parameter. 
      /// </summary>
      public ushort Length { get; set; }

      public BleData()
      {
         this.Data = null;
         this.Length = 0;
      }

      /// <summary>
      /// Creates a new BleData with a random DataId
      /// </summary>
      /// <param name="data">the data to be included in this BleData</param>
      public BleData(byte[] data)
      {
         // The shared Random is created lazily on first use and reused, so later instances draw
         // from the same sequence.
         if (random == null)
         {
            random = new Random();
         }

         // Random.Next is non-negative, so DataId never has its top bit set.
         this.DataId = (uint) random.Next();
         // The input is copied, so later changes to the caller's array do not affect this
         // instance.
         this.Data = new byte[data.Length];
         Array.Copy(data, 0, this.Data, 0, data.Length);
         // Lengths above 65535 wrap when cast to ushort, so Length then no longer matches
         // Data.Length.
         this.Length = (ushort) data.Length;
      }

      /// <summary>
      /// Decodes the layout written by Encode: 4-byte DataId, 2-byte Length, a presence byte, then
      /// Length data bytes only when present.
      /// </summary>
      public BleData(byte[] buffer, ref int offset)
      {
         this.DataId = BufferAccess.ReadUInt32LittleEndian(buffer, offset);
         offset += 4;

         this.Length = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
         offset += 2;

         // Data is read only when the presence byte is exactly 1 and Length is nonzero; otherwise
         // no data bytes are consumed and Data stays null. The presence byte itself is always
         // consumed.
         if (buffer[offset++] == 1 && this.Length > 0)
         {
            this.Data = new byte[this.Length];
            Array.Copy(buffer, offset, this.Data, 0, this.Length);
            offset += this.Length;
         }
         else
         {
            this.Data = null;
         }
      }

      public DataBlock Encode()
      {
         DataBlock block = new DataBlock();

         block.Add(this.DataId);
         block.Add(this.Length);

         // The presence byte is 1 when Data is set and 0 otherwise; Length is written either way,
         // even if it differs from Data.Length.
         if (this.Data != null)
         {
            block.Add((byte) 1);
            block.Add(this.Data);
         }
         else
         {
            block.Add((byte) 0);
         }

         return block;
      }

      /// <summary>
      /// DataId is ignored: two buffers with equal Length and equal content compare equal.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (obj == null || obj.GetType() != typeof(BleData))
         {
            return false;
         }

         BleData second = (BleData) obj;

         if (this.Length != second.Length)
         {
            return false;
         }

         if (this.Data == null && second.Data == null)
         {
            return true;
         }

         if (this.Data == null || second.Data == null)
         {
            return false;
         }

         return this.Data.SequenceEqual(second.Data);
      }
   }
   #endregion
}
