/*
 * Holds a frame type with a private copy of a byte range; the whole-array constructor chains into
 * the range constructor, and Data hands back that internal array itself.
 */
using System;

namespace Talralor.Bluetooth.Connectivity.Transport
{
    public class Frame
    {
        private readonly FrameType type;
        private readonly byte[] data;

        public FrameType Type
        {
            get { return type; }
        }

        public byte[] Data
        {
            get { return data; }
        }

        /// <summary>
        /// A null data throws here, while reading Length for the chained call.
        /// </summary>
        public Frame(FrameType type, byte[] data) : this(type, data, 0, data.Length)
        {
        }

        public Frame(FrameType type, byte[] buffer, int offset, int count)
        {
            this.type = type;

            data = new byte[count];

            // Copying means later writes to buffer leave the frame unchanged; a bad offset or
            // count makes Array.Copy throw.
            Array.Copy(buffer, offset, Data, 0, count);
        }
    }
}
