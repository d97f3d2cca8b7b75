/*
 * Encodes a signing request: an operation byte, a zero pad to an even offset, the 16-bit byte
 * length, padding up to the message array's alignment, then the message bytes.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcSignCmd : IEncodable
    {
        public GapcOperation Operation { get; private set; }

        public ushort ByteLen { get; private set; }

        public ByteArray Msg { get; private set; }

        public GapcSignCmd(GapcOperation operation, ushort byteLen, ByteArray msg)
        {
            this.Operation = operation;
            // The length is stored as given and is not compared with the message's actual size.
            this.ByteLen = byteLen;
            this.Msg = msg;
        }

        public DataBlock Encode()
        {
            DataBlock res = new DataBlock();

            res.Add((byte)this.Operation);

            while (res.Count % 2 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.ByteLen);

            while (res.Count % ByteArray.Alignment != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.Msg.Encode());

            return res;
        }
    }
}
