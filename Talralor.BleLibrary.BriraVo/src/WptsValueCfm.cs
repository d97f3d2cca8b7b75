/*
 * Decodes two byte fields and then a WptsValueCfmTag, aligning the offset to the tag's Alignment
 * in between.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class WptsValueCfm
    {
        private byte attribId;
        public byte AttribId { get { return attribId; } private set { attribId = value; } }

        private byte status;
        public byte Status { get { return status; } private set { status = value; } }

        private WptsValueCfmTag value;
        public WptsValueCfmTag Value { get { return this.value; } private set { this.value = value; } }

        public WptsValueCfm(byte[] data, ref int offset) 
        {
            this.AttribId = Utility.ReadUInt8(data, offset++);
            this.Status = Utility.ReadUInt8(data, offset++);
            // Rounds up to a multiple of the tag alignment, 2: offset 3 becomes 4 and 4 stays 4.
            // The tag then starts on an even position, where its inner even rounding matches the
            // Encode layouts.
            offset = ((offset + WptsValueCfmTag.Alignment - 1) / WptsValueCfmTag.Alignment) * WptsValueCfmTag.Alignment;
            this.Value = new WptsValueCfmTag(data, ref offset);
        }
    }
}
