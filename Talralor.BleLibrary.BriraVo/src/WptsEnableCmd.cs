/*
 * Encodes an enable command: the Conidx byte, then NtfIndCfg aligned to a 2-byte boundary. It has
 * no constructor that parses bytes.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    using System;

    public class WptsEnableCmd : IEncodable {
        public Byte Conidx { get; private set; }

        public ushort NtfIndCfg { get; private set; }

        public WptsEnableCmd(Byte conidx, ushort ntfIndCfg) {
            this.Conidx = conidx;
            this.NtfIndCfg = ntfIndCfg;
        }

        public DataBlock Encode() {
            var data = new DataBlock();
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(Conidx);
            // align
            while (data.Count % 2 != 0) {
                data.Add((byte)(0));
            }
            data.Add(NtfIndCfg);
            return data;
        }
    }
}
