/*
 * Builds a command from an operation code, two 16-bit values and a security level byte. Encode
 * appends them in that order, adding zero bytes so that each 16-bit value starts at an even Count
 * in the block.
 */
using System;
using Newtonsoft.Json;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmLepsmRegisterCmd : IEncodable
    {
        [JsonProperty(Order = 0)]
        public GapmOperationFlags Operation { get; private set; }
        [JsonProperty(Order = 1)]
        public UInt16 LePsm { get; private set; }
        [JsonProperty(Order = 2)]
        public UInt16 AppTask { get; private set; }
        [JsonProperty(Order = 3)]
        public Byte SecLvl { get; private set; }

        public GapmLepsmRegisterCmd(GapmOperationFlags operation, UInt16 lePsm, UInt16 appTask, Byte secLvl)
        {
            Operation = operation;
            LePsm = lePsm;
            AppTask = appTask;
            SecLvl = secLvl;
        }

        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            b.Add((byte)Operation);
            // After the one-byte operation the count is odd, so a single zero byte is added and
            // LePsm starts at position 2.
            while ((b.Count % 2) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(LePsm);
            while ((b.Count % 2) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(AppTask);
            // Every count is a multiple of 1, so this loop adds nothing and SecLvl directly
            // follows AppTask.
            while ((b.Count % 1) != 0)
            {
                b.Add((byte)0);
            }

            b.Add(SecLvl);
            return b;
        }
    }
}
