/*
 * Parses an advertising data response: a Status byte, a DataLen byte, then a ByteArray placed at
 * ByteArray.Alignment.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsGetAdvDataRsp
    {        
        private byte status;
        private byte dataLen;
        private ByteArray advData;                
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
        public byte DataLen
        {
            get { return dataLen; }
            private set { dataLen = value; }
        }
        public ByteArray AdvData
        {
            get { return advData; }
            private set { this.advData = value; }
        }
                
        public CppsGetAdvDataRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
            this.DataLen = Utility.ReadUInt8(data, offset++);
            // Rounds offset up to ByteArray's boundary before the array is parsed. DataLen is only
            // stored; the ByteArray constructor parses the array itself.
            offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment) * ByteArray.Alignment;
            this.AdvData = new ByteArray(data, ref offset);
        }
}
}
