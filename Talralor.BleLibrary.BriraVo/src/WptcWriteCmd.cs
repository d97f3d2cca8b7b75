/*
 * Builds a write command: an Operation byte and a WriteCode byte, then a WptcWriteValueTag. It is
 * encode-only, with no constructor that parses bytes.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    using System;

    public class WptcWriteCmd : IEncodable {
        public Byte Operation { get; private set; }

        public Byte WriteCode { get; private set; }

        public WptcWriteValueTag Value { get; private set; }

        public WptcWriteCmd(Byte operation, Byte writeCode, WptcWriteValueTag value) {
            this.Operation = operation;
            this.WriteCode = writeCode;
            this.Value = value;
        }

        public DataBlock Encode() {
            var data = new DataBlock();
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(Operation);
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(WriteCode);
            // align
            while (data.Count % WptcWriteValueTag.Alignment != 0) {
                data.Add((byte)(0));
            }
            data.Add(Value.Encode());
            return data;
        }
    }
}
