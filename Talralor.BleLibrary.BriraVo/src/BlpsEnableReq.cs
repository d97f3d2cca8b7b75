/*
 * Writes a connection index byte and two ushort enable values into a DataBlock, inserting zero
 * bytes so that each ushort starts at an even offset within the block.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpsEnableReq:IEncodable
    {
        byte conidx;
        public byte Conidx { get { return conidx; } private set { conidx = value; } }
        ushort bpMeasIndEn;
        public ushort BpMeasIndEn { get { return bpMeasIndEn; } private set { bpMeasIndEn = value; } }
        ushort intermCpNtfEn;
        public ushort IntermCpNtfEn { get { return intermCpNtfEn; } private set { intermCpNtfEn = value; } }
        public BlpsEnableReq(byte conidx,ushort bpMeasIndEn,ushort intermCpNtfEn)
        {
            Conidx = conidx;
            BpMeasIndEn = bpMeasIndEn;
            IntermCpNtfEn = intermCpNtfEn;
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(Conidx);
            // Conidx leaves Count at 1, so one zero byte is added and BpMeasIndEn starts at offset
            // 2.
            while(block.Count % 2 != 0)
                block.Add((byte)0);
            block.Add(BpMeasIndEn);
            // The check is repeated before IntermCpNtfEn so that it starts at an even offset
            // whatever number of bytes the previous Add wrote.
            while(block.Count % 2 != 0)
                block.Add((byte)0);
            block.Add(IntermCpNtfEn);
            return block;
        }
    }
}
