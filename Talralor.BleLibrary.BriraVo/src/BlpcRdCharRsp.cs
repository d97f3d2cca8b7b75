/*
 * Writes ResultLength, DataLength and a fixed 24-byte BlpcRdCharArray into a DataBlock in that
 * order. No padding is added because each part has alignment 1.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpcRdCharRsp:IEncodable
    {
        byte resultLength;
        public byte ResultLength { get { return resultLength; } private set { resultLength = value; } }
        byte dataLength;
        public byte DataLength { get { return dataLength; } private set { dataLength = value; } }
        BlpcRdCharArray data;
        public BlpcRdCharArray Data { get { return data; } private set { data = value; } }
        public BlpcRdCharRsp(byte resultLength,byte dataLength,BlpcRdCharArray data)
        {
            ResultLength = resultLength;
            DataLength = dataLength;
            // Data is kept by reference, and DataLength is never checked against it.
            Data = data;
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(ResultLength);
            while(block.Count % 1 != 0)
                block.Add((byte)0);
            block.Add(DataLength);
            while(block.Count % (BlpcRdCharArray.Alignment) != 0)
                block.Add((byte)0);
            // Data must be non-null. It always contributes its full 24 bytes, whatever value
            // DataLength holds.
            block.Add(Data.Encode());
            return block;
        }
    }
}
