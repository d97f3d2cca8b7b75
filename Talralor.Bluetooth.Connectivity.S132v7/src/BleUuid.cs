/*
 * Holds a 16-bit UUID value and a type byte, and converts both to and from the same 3-byte form:
 * the value little-endian, then the type. The two value constructors limit the type: the short
 * form always uses 1, and an explicit type must be 2 or more. The buffer constructor accepts any
 * type byte read from the data.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
   using System;
   using Talralor.DotNETLibrary.Utility;

   #region Library definitions
   public class BleUuid : IEncodable
   {
      /// <summary>
      /// 16-bit UUID value of the UUID or 16-bit part of 128-bit VUID
      /// </summary>
      public ushort Uuid { get; private set; }

      /// <summary>
      /// Identification of TYPE of UUID: BLE_UUID_TYPE_BLE, BLE_UUID_TYPE_VENDOR_BEGIN, etc.    
      /// </summary>
      public byte Type { get; private set; }

      public BleUuid(byte type, ushort uuid)
      {
         if (type <= 1)
         {
            throw new ArgumentException("Uuid type must be 2 or higher for 128bit UUID's");
         }

         this.Uuid = uuid;
         this.Type = type;
      }

      public BleUuid(ushort uuid)
      {
         this.Uuid = uuid;
         this.Type = 1;
      }

      /// <summary>
      /// Advances offset by exactly 3, so for the bytes 34 12 02 it yields Uuid 0x1234 and Type 2.
      /// </summary>
      public BleUuid(byte[] buffer, ref int offset)
      {
         this.Uuid = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
         offset += 2;

         this.Type = buffer[offset++];
      }

      public DataBlock Encode()
      {
         DataBlock block = new DataBlock() { this.Uuid, this.Type };
         return block;
      }

      public override string ToString()
      {
         return string.Format("Type:{0} Uuid:0x{1:X4}", this.Type, this.Uuid);
      }
   }
   #endregion
}
