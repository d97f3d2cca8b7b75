/*
 * Writes an Operation byte, a DescCode byte and a ushort NtfindCfg into a DataBlock in that order,
 * padding before the ushort if needed so that it starts at an even offset within the block.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppcCfgNtfindCmd:IEncodable
    {
        byte operation;
        public byte Operation { get { return operation; } private set { operation = value; } }
        byte descCode;
        public byte DescCode { get { return descCode; } private set { descCode = value; } }
        ushort ntfindCfg;
        public ushort NtfindCfg { get { return ntfindCfg; } private set { ntfindCfg = value; } }
        public CppcCfgNtfindCmd(byte operation,byte descCode,ushort ntfindCfg)
        {
            Operation = operation;
            DescCode = descCode;
            NtfindCfg = ntfindCfg;
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(Operation);
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(DescCode);
            // The two bytes before it already bring Count to 2, so no padding is added and
            // NtfindCfg starts at offset 2. Moving a byte field after it would change that layout.
            while(block.Count % 2 != 0)
                block.Add((byte)0);
            block.Add(NtfindCfg);
            return block;
        }
    }
}
