/*
 * Encodes a 16-bit flag word in which only bit 0 can be set. The word is 1 when audio mode 0 is
 * supported and 0 otherwise.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmAudioCfgFlag : IEncodable
    {
        public static int Alignment
        {
            get
            {
                return 2;
            }
        }

        public ushort Data { get; private set; }

        public GapmAudioCfgFlag(bool audioMode0Supported)
        {
            // Data starts at zero, so the sum equals the single bit.
            this.Data = (ushort)(this.Data + (audioMode0Supported ? (1 << 0) : 0));
        }
        
        public DataBlock Encode()
        {
            return new DataBlock
                       {
                           this.Data
                       };
        }
    }
}
