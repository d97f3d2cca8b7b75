/*
 * Keeps one boolean per channel for 40 channels and packs them into five bytes, with channel i
 * going to bit i % 8 of byte i / 8.
 */
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    public class BleGapChMask : IEncodable
    {
        public bool[] Mask { get; set; }

        private int MaskSize = 40;

        public BleGapChMask()
        {
            Mask = new bool[MaskSize];

            for (int chan = 0; chan < MaskSize; chan++)
            {
                Mask[chan] = false;
            }
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            byte[] mask = new byte[(MaskSize + 7) / 8];

            for (int i = 0; i < MaskSize; i++)
            {
                // Example: if only channel 10 is set, byte 1 gets the value 0x04.
                if (Mask[i])
                    mask[i / 8] |= (byte)(1 << (i % 8));
            }

            // A constant byte of 1 comes before the five packed bytes.
            block.Add((byte)1);
            block.Add(mask);

            return block;
        }
    }
}
