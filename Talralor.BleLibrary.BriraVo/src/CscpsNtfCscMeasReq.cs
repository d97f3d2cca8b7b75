/*
 * Encodes a measurement notification request: a Flags byte followed by four 16-bit values, each
 * starting at an even offset. WheelRev is the only signed value. Only encoding is provided, and
 * the properties cannot change after the constructor runs.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CscpsNtfCscMeasReq : IEncodable
    {
        public byte Flags { get; private set; }
        public UInt16 CumulCrankRev { get; private set; }
        public UInt16 LastCrankEvtTime { get; private set; }
        public UInt16 LastWheelEvtTime { get; private set; }
        public Int16 WheelRev { get; private set; }

        public CscpsNtfCscMeasReq(byte flags, UInt16 cumulCrankRev, UInt16 lastCrankEvtTime, UInt16 lastWheelEvtTime, Int16 wheelRev)
        {
            Flags = flags;
            CumulCrankRev = cumulCrankRev;
            LastCrankEvtTime = lastCrankEvtTime;
            LastWheelEvtTime = lastWheelEvtTime;
            WheelRev = wheelRev;
        }


        public DataBlock Encode()
        {
            var output = new DataBlock();
            while ((output.Count % 1) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(Flags);
            // Flags leaves Count at 1, so one zero byte is inserted and CumulCrankRev starts at
            // offset 2.
            while ((output.Count % 2) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(CumulCrankRev);
            // Each later 16-bit value begins at an even Count (4, 6, then 8). The block totals ten
            // bytes: one flag byte, one pad byte and four two-byte values.
            while ((output.Count % 2) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(LastCrankEvtTime);
            while ((output.Count % 2) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(LastWheelEvtTime);
            while ((output.Count % 2) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(WheelRev);
            return output;
        }
    }
}
