/*
 * Encodes a completion event as Conidx, Operation and Status written back to back. There is no
 * decoding constructor, so instances are only built from values.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CscpsCmpEvt : IEncodable
    {
        public byte Conidx { get; private set; }
        public byte Operation { get; private set; }
        public byte Status { get; private set; }

        public CscpsCmpEvt(byte conidx, byte operation, byte status)
        {
            Conidx = conidx;
            Operation = operation;
            Status = status;
        }


        /// <summary>
        /// Each call creates a new DataBlock, so repeated calls return separate blocks with equal
        /// content and leave the properties unchanged.
        /// </summary>
        public DataBlock Encode()
        {
            var output = new DataBlock();
            while ((output.Count % 1) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(Conidx);
            while ((output.Count % 1) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(Operation);
            while ((output.Count % 1) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(Status);
            return output;
        }
    }
}
