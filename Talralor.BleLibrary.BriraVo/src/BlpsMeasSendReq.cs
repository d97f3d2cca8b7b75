/*
 * Writes a connection index byte, a FlagIntermCp byte and a variable-length measurement value into
 * a DataBlock in that order. No padding is added because all three parts have alignment 1.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpsMeasSendReq:IEncodable
    {
        byte conidx;
        public byte Conidx { get { return conidx; } private set { conidx = value; } }
        byte flagIntermCp;
        public byte FlagIntermCp { get { return flagIntermCp; } private set { flagIntermCp = value; } }
        ByteArray measVal;
        public ByteArray MeasVal { get { return measVal; } private set { measVal = value; } }
        public BlpsMeasSendReq(byte conidx,byte flagIntermCp,ByteArray measVal)
        {
            Conidx = conidx;
            FlagIntermCp = flagIntermCp;
            MeasVal = measVal;
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(Conidx);
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(FlagIntermCp);
            while(block.Count % (ByteArray.Alignment) != 0)
                block.Add((byte)0);
            // MeasVal must be non-null. It is written last with no length prefix, and the
            // ByteArray decoder reads every remaining byte, so it has to stay the final field.
            block.Add(MeasVal.Encode());
            return block;
        }
    }
}
