/*
 * Encodes a start-advertising command with an air operation, minimum and maximum intervals, a
 * channel map byte and advertising info. Each composite or 16-bit field is preceded by zero bytes
 * that align it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmStartAdvertiseCmd : IEncodable
    {
        public GapmAirOperation Operation { get; private set; }
        public ushort IntvMin { get; private set; }
        public ushort IntvMax { get; private set; }
        public AdvChannelMap ChannelMap { get; private set; }
        public GapmAdvInfo Data { get; private set; }

        public GapmStartAdvertiseCmd(GapmAirOperation operation, ushort intvMin, ushort intvMax, AdvChannelMap channelMap, GapmAdvInfo data)
        {
            Operation = operation;
            IntvMin = intvMin;
            IntvMax = intvMax;
            ChannelMap = channelMap;
            Data = data;
        }

        public DataBlock Encode()
        {
            // The block starts empty, so the first alignment loop adds nothing, because a length
            // of 0 is a multiple of any alignment.
            var b = new DataBlock();
            while (b.Count % GapmAirOperation.Alignment != 0) b.Add((byte) 0);

            b.Add(Operation.Encode());
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(IntvMin);
            while (b.Count % 2 != 0) b.Add((byte) 0);

            b.Add(IntvMax);
            // The channel map is appended as one byte directly after IntvMax, with no padding
            // step.
            b.Add((byte) ChannelMap);
            while (b.Count % GapmAdvInfo.Alignment != 0) b.Add((byte) 0);

            b.Add(Data.Encode());
            return b;
        }
    }
}
