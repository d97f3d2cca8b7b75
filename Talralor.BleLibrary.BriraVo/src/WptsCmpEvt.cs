/*
 * Carries an Operation byte and a Status byte and encodes them back to back in that order. Its
 * modulo-1 alignment loops never add padding, and it has no constructor that parses bytes.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    using System;

    public class WptsCmpEvt : IEncodable {
        public Byte Operation { get; private set; }

        public Byte Status { get; private set; }

        public WptsCmpEvt(Byte operation, Byte status) {
            this.Operation = operation;
            this.Status = status;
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
            data.Add(Status);
            return data;
        }
    }
}
