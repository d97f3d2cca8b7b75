/*
 * A mutable running register that Crc32 creates in Initialize, advances in Update and converts to
 * the result in Finalize.
 */
namespace Talralor.DotNETLibrary.Crc
{
    public class Crc32Data
    {
        private uint value;

        public uint Value
        {
            get => this.value;
            set => this.value = value;
        }

        public Crc32Data(uint initialValue)
        {
            this.Value = initialValue;
        }
    }
}
