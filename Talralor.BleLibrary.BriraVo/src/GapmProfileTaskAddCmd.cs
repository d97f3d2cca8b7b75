/*
 * Builds a command from an operation code, a security level byte, three 16-bit values and a
 * ParamArray, and Encode appends them in property order. Before each field, zero bytes are added
 * until the block's Count is a multiple of that field's alignment: 1 for bytes, 2 for 16-bit
 * values, and ParamArray.Alignment for the array. Padding is therefore measured from the block's
 * own start, not from any outer buffer.
 */
using System;
using Newtonsoft.Json;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmProfileTaskAddCmd : IEncodable
    {
        [JsonProperty(Order = 0)]
        public GapmOperationFlags Operation { get; private set; }
        [JsonProperty(Order = 1)]
        public Byte SecLvl { get; private set; }
        [JsonProperty(Order = 2)]
        public UInt16 PrfTaskId { get; private set; }
        [JsonProperty(Order = 3)]
        public UInt16 AppTask { get; private set; }
        [JsonProperty(Order = 4)]
        public UInt16 StartHdl { get; private set; }
        [JsonProperty(Order = 5)]
        public ParamArray Param { get; private set; }

        public GapmProfileTaskAddCmd(GapmOperationFlags operation, Byte secLvl, UInt16 prfTaskId, UInt16 appTask, UInt16 startHdl, ParamArray param)
        {
            Operation = operation;
            SecLvl = secLvl;
            PrfTaskId = prfTaskId;
            AppTask = appTask;
            StartHdl = startHdl;
            Param = param;
        }

        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            b.Add((byte)Operation);
            // Count modulo 1 is always 0, so SecLvl follows the operation with no padding.
            while ((b.Count % 1) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(SecLvl);
            // The two bytes written so far make Count even, so PrfTaskId needs no padding.
            while ((b.Count % 2) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(PrfTaskId);
            while ((b.Count % 2) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(AppTask);
            while ((b.Count % 2) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(StartHdl);
            while ((b.Count % ParamArray.Alignment) != 0)
            {
                b.Add((byte)0);
            }

            // Param supplies its own bytes through its Encode, placed after the padding above.
            b.Add(Param.Encode());
            return b;
        }
    }
}
