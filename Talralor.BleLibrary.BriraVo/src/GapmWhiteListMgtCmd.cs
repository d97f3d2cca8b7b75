/*
 * Encodes a list-management command: an operation byte, a one-byte count Nb, then the device
 * address value after padding to GapBdaddr.Alignment.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmWhiteListMgtCmd : IEncodable
    {
        public GapmOperationFlags Operation { get; private set; }
        public byte Nb { get; private set; }
        public GapBdaddr Devices { get; private set; }

        public GapmWhiteListMgtCmd(GapmOperationFlags operation, byte nb, GapBdaddr devices)
        {
            Operation = operation;
            Nb = nb;
            Devices = devices;
        }

        public DataBlock Encode()
        {
            var b = new DataBlock();
            b.Add((byte) Operation);
            while (b.Count % 1 != 0) b.Add((byte) 0);

            // Nb needs no alignment, so the loop before it never pads, and it is written as given.
            b.Add(Nb);
            while (b.Count % GapBdaddr.Alignment != 0) b.Add((byte) 0);

            b.Add(Devices.Encode());
            return b;
        }
    }
}
