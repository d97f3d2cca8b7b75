/*
 * A mutable one-byte register that Crc8 sets to InitialValue, overwrites for each input byte and
 * finalizes into the result.
 */
namespace Talralor.DotNETLibrary.Crc
{
    public class Crc8Data
    {
        private byte value;

        public byte Value
        {
            get => this.value;
            set => this.value = value;
        }

        public Crc8Data(byte initialValue)
        {
            this.Value = initialValue;
        }
    }
}
