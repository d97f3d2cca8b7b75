/*
 * Describes a service by its start handle, task id, permission byte, attribute count, UUID and
 * attribute descriptor array, and converts it both ways between objects and bytes. The byte
 * constructor and Encode walk the fields in the same order and apply the same alignment before
 * each one, so fields are read from the positions Encode writes them to. The UUID and the
 * descriptor array are handled by their own decoders and encoders, which advance the shared
 * offset.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
   public class GattmSvcDesc : IEncodable
   {
      /// <summary>
      /// The struct's alignment is the largest of its fields' alignments, so it is at least 2
      /// because of the 16-bit fields. Encode pads its output at the end to a multiple of this
      /// value.
      /// </summary>
      public static Int32 Alignment { get { return Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(1, 2), 2), 1), 1), FixLengthUuid.Alignment), GattmAttDescArray.Alignment); } }

      private UInt16 startHdl;
      public UInt16 StartHdl { get { return startHdl; } private set { startHdl = value; } }

      private UInt16 taskId;
      public UInt16 TaskId { get { return taskId; } private set { taskId = value; } }

      private Byte perm;
      public Byte Perm { get { return perm; } private set { perm = value; } }

      private Byte nbAtt;
      public Byte NbAtt { get { return nbAtt; } private set { nbAtt = value; } }

      private FixLengthUuid uuid;
      public FixLengthUuid Uuid { get { return uuid; } private set { uuid = value; } }

      private GattmAttDescArray atts;
      public GattmAttDescArray Atts { get { return atts; } private set { atts = value; } }

      public GattmSvcDesc(UInt16 startHdl, UInt16 taskId, Byte perm, Byte nbAtt, FixLengthUuid uuid, GattmAttDescArray atts)
      {
         StartHdl = startHdl;
         TaskId = taskId;
         Perm = perm;
         NbAtt = nbAtt;
         Uuid = uuid;
         Atts = atts;
      }

      public GattmSvcDesc(Byte[] data, ref Int32 offset)
      {
         offset = ((offset + 1) / 2 * 2);
         StartHdl = Utility.ReadUInt16LittleEndian(data, offset);
         offset = (offset + 2);
         offset = ((offset + 1) / 2 * 2);
         TaskId = Utility.ReadUInt16LittleEndian(data, offset);
         offset = (offset + 2);
         Perm = Utility.ReadUInt8(data, offset++);
         NbAtt = Utility.ReadUInt8(data, offset++);
         // Starting from offset 0, the fixed fields fill bytes 0 to 5, so offset is 6 here. It is
         // then rounded up to the UUID's alignment before the UUID is parsed.
         offset = ((offset + FixLengthUuid.Alignment - 1) / FixLengthUuid.Alignment * FixLengthUuid.Alignment);
         Uuid = new FixLengthUuid(data, ref offset);
         offset = ((offset + GattmAttDescArray.Alignment - 1) / GattmAttDescArray.Alignment * GattmAttDescArray.Alignment);
         Atts = new GattmAttDescArray(data, ref offset);
      }

      public DataBlock Encode()
      {
         DataBlock b = new DataBlock();
         while (b.Count % 2 != 0) { b.Add((Byte)0); }
         b.Add(StartHdl);
         while (b.Count % 2 != 0) { b.Add((Byte)0); }
         b.Add(TaskId);
         while (b.Count % 1 != 0) { b.Add((Byte)0); }
         b.Add(Perm);
         while (b.Count % 1 != 0) { b.Add((Byte)0); }
         b.Add(NbAtt);
         while (b.Count % FixLengthUuid.Alignment != 0) { b.Add((Byte)0); }
         b.Add(Uuid.Encode());
         while (b.Count % GattmAttDescArray.Alignment != 0) { b.Add((Byte)0); }
         b.Add(Atts.Encode());
         while (b.Count % Alignment != 0) { b.Add((Byte)0); }
         return b;
      }
   }
}
