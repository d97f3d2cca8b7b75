using System.Collections.Generic;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Used to carry a fixed length GapBdaddr array.
    /// </summary>
    public class GapBdaddrArray : IEncodable
    {
        /// <summary>
        /// Never assigned, so it stays 0; decoding does not use it.
        /// </summary>
        static public readonly int ArrayLength;
        public GapBdaddr[] ArrayInst { get; private set; }

        static public int Alignment
        {
            get { return GapBdaddr.Alignment; }
        }

        public GapBdaddrArray(GapBdaddr[] data)
        {
            this.ArrayInst = data;
        }

        public GapBdaddrArray(byte[] data, ref int offset)
        {
            // Decodes repeated GapBdaddr entries until the buffer runs out.
            offset = (offset + GapBdaddr.Alignment - 1) / GapBdaddr.Alignment * GapBdaddr.Alignment;
            var list = new List<GapBdaddr>(); try {
                // The loop ends only when a read throws; the exception is absorbed and the
                // finally block keeps the entries already parsed.
                while (true) // Loop indefinitely.
                    list.Add(new GapBdaddr(data, ref offset));
            }
            catch {
            }
            finally {
                // If nothing was parsed, ArrayInst stays null.
                if (list.Count != 0) {
                    this.ArrayInst = new GapBdaddr[list.Count];
                    for (int i = 0; i < list.Count; i++) {
                        this.ArrayInst[i] = list[i];
                    }
                }
            }
        }

        public DataBlock Encode()
        {
            var data = new DataBlock();
            // Each element encodes its own trailing padding, so nothing more is inserted between
            // entries.
            foreach (var e in this.ArrayInst) {
                data.Add(e.Encode());
            }
            return data;
        }
    }
}
