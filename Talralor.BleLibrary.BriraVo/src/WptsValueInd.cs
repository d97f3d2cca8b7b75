/*
 * Decodes an AttribId byte followed by a WptsValueIndTag. Between them it rounds the offset up to
 * the tag's Alignment, so the tag starts on that boundary.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class WptsValueInd
    {
        private byte attribId;
        public byte AttribId { get { return attribId; } private set { attribId = value; } }

        private WptsValueIndTag value;
        public WptsValueIndTag Value { get { return this.value; } private set { this.value = value; } }

        public WptsValueInd(byte[] data, ref int offset) 
        {
            this.AttribId = Utility.ReadUInt8(data, offset++);
            offset = ((offset + WptsValueIndTag.Alignment - 1) / WptsValueIndTag.Alignment) * WptsValueIndTag.Alignment;
            this.Value = new WptsValueIndTag(data, ref offset);
        }
    }
}
