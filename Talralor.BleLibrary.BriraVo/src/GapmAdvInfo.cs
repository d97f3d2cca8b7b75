/*
 * Holds one of two alternatives in a fixed 69-byte field: host advertising settings or a direct
 * peer address. The object constructors record which alternative is set, and Encode writes that
 * one and then fills the remainder with zeros. Decoding from bytes tries both alternatives from
 * the same start offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmAdvInfo : IEncodable
    {
        /// <summary>
        /// Selects which alternative Encode writes. The byte constructor never assigns it, so there
        /// it keeps its default value, Host.
        /// </summary>
        private AdvInfoKind kind;

        public static int Alignment
        {
            get
            {
                return 1;
            }
        }

        public GapmAdvHost Host { get; private set; }

        public GapBdaddr Direct { get; private set; }

        public GapmAdvInfo(GapmAdvHost host)
        {
            this.kind = AdvInfoKind.Host;
            this.Host = host;
            this.Direct = null;
        }

        public GapmAdvInfo(GapBdaddr direct)
        {
            this.kind = AdvInfoKind.Direct;
            this.Direct = direct;
            this.Host = null;
        }

        /// <summary>
        /// Tries to decode both forms from the same start offset and leaves null any form that
        /// throws. The caller's offset is advanced past the fixed 69-byte field.
        /// </summary>
        public GapmAdvInfo(byte[] data, ref int offset)
        {
            try
            {
                // Each attempt works on its own copy of the offset, so a failed or partial decode
                // does not move the caller's position.
                int hostOffset = offset;
                this.Host = new GapmAdvHost(data, ref hostOffset);
            }
            catch
            {
            }

            try
            {
                int directOffset = offset;
                this.Direct = new GapBdaddr(data, ref directOffset);
            }
            catch
            {
            }

            // The caller's offset moves by the field size no matter how many bytes either decode
            // consumed.
            offset += 69;
        }

        public DataBlock Encode()
        {
            DataBlock res = new DataBlock();
            DataBlock content = new DataBlock();

            switch (this.kind)
            {
                case AdvInfoKind.Host:
                    content = this.Host.Encode();
                    break;
                case AdvInfoKind.Direct:
                    content = this.Direct.Encode();
                    break;
            }

            res.Add(content);

            // Pads from the content's size up to 69, so 8 bytes of content get 61 zeros. Content
            // of 69 bytes or more gets no padding and is not truncated.
            for (int i = content.Count; i < 69; i++)
            {
                res.Add((byte)0);
            }

            return res;
        }

        private enum AdvInfoKind
        {
            Host = 0,
            Direct = 1,
        }
    }
}
