/*
 * Wraps one PruAlert byte for an alert notify command and encodes only that byte. The modulo-1
 * alignment loop never pads, and there is no constructor that parses bytes.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    using System;

    public class WptsPruAlertNotifyCmd : IEncodable {
        public Byte PruAlert { get; private set; }

        public WptsPruAlertNotifyCmd(Byte pruAlert) {
            this.PruAlert = pruAlert;
        }

        public DataBlock Encode() {
            var data = new DataBlock();
            // align
            while (data.Count % 1 != 0) {
                data.Add((byte)(0));
            }
            data.Add(PruAlert);
            return data;
        }
    }
}
