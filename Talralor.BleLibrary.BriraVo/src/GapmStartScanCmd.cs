/*
 * Encodes a start-scan command: the air operation, then the scan interval and window as 16-bit
 * fields aligned to even offsets, then three one-byte settings for mode, filter policy and
 * duplicate filtering.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmStartScanCmd : IEncodable
    {
        public GapmAirOperation Operation { get; private set; }
        public ushort Interval { get; private set; }
        public ushort Window { get; private set; }
        public GapScanMode Mode { get; private set; }
        public ScanFilterPolicy FiltPolicy { get; private set; }
        public ScanDupFilterPolicy FilterDuplic { get; private set; }

        public GapmStartScanCmd(GapmAirOperation operation, ushort interval, ushort window, GapScanMode mode, ScanFilterPolicy filtPolicy, ScanDupFilterPolicy filterDuplic)
        {
            Operation = operation;
            Interval = interval;
            Window = window;
            Mode = mode;
            FiltPolicy = filtPolicy;
            FilterDuplic = filterDuplic;
        }

        public DataBlock Encode()
        {
            var b = new DataBlock();
            while (b.Count % GapmAirOperation.Alignment != 0) b.Add((byte) 0);

            b.Add(Operation.Encode());
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(Interval);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(Window);
            // The last three fields are enum values cast to bytes and appended back to back with
            // no padding, so Window's position fixes all their offsets.
            b.Add((byte) Mode);
            b.Add((byte) FiltPolicy);
            b.Add((byte) FilterDuplic);
            return b;
        }
    }
}
