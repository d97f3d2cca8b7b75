/*
 * A mutable running register that Crc16 sets in Initialize, advances in Update and turns into the
 * result in Finalize.
 */
namespace Talralor.DotNETLibrary.Crc
{
    public class Crc16Data
    {
        private ushort value;

        public ushort Value
        {
            get => this.value;
            set => this.value = value;
        }

        public Crc16Data(ushort initialValue)
        {
            this.Value = initialValue;
        }
    }
}
