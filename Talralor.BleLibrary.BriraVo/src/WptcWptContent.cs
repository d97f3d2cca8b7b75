/*
 * Wraps a single PrfSvc record. It reads the record from a byte buffer after aligning the offset,
 * and writes it back with alignment padding before and after.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    using System;

    public class WptcWptContent : IEncodable {
        public static int Alignment { get { return Math.Max(1, PrfSvc.Alignment); } }

        public PrfSvc Svc { get; private set; }

        public WptcWptContent(PrfSvc svc) {
            this.Svc = svc;
        }
        public WptcWptContent(byte[] data, ref int offset) {
            // align
            offset = (offset + (PrfSvc.Alignment - 1)) / PrfSvc.Alignment * PrfSvc.Alignment;
            Svc = new PrfSvc(data, ref offset);
        }

        public DataBlock Encode() {
            var data = new DataBlock();
            // align
            while (data.Count % PrfSvc.Alignment != 0) {
                data.Add((byte)(0));
            }
            data.Add(Svc.Encode());
            // align
            while (data.Count % Alignment != 0) {
                data.Add((byte)(0));
            }
            return data;
        }
    }
}
