/*
 * Encodes an enable response with the same layout as DiscEnableReq, with a Status byte in place of
 * ConType, followed by padding to DiscDisContent.Alignment and the encoded DiscDisContent.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class DiscEnableRsp : IEncodable
    {
        public byte Status { get; private set; }
        public DiscDisContent Dis { get; private set; }

        public DiscEnableRsp(byte status, DiscDisContent dis)
        {
            Status = status;
            Dis = dis;
        }


        public DataBlock Encode()
        {
            var output = new DataBlock();
            while ((output.Count % 1) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(Status);
            while ((output.Count % DiscDisContent.Alignment) != 0)
            {
                output.Add((Byte)0);
            }
            // Dis must be set, because a null Dis throws NullReferenceException when its Encode is
            // called here.
            output.Add(Dis.Encode());
            return output;
        }
    }
}
