/*
 * Event payload that keeps its own copy of the bytes, so reusing the source buffer afterwards
 * leaves Data unchanged.
 */
using System;

namespace Talralor.DotNETLibrary.Communication.Serial.Driver
{
    public class DataReceivedEventArgs : EventArgs
    {
        private readonly byte[] data;

        public byte[] Data
        {
            get { return this.data; }
        }

        /// <summary>
        /// Copies count bytes from offset; offset 2, count 3 takes buffer[2], [3] and [4].
        /// </summary>
        public DataReceivedEventArgs(byte[] buffer, int offset, int count)
        {
            this.data = new byte[count];
            Array.Copy(buffer, offset, Data, 0, count);
        }

        public DataReceivedEventArgs(byte[] data)
        {
            this.data = new byte[data.Length];
            Array.Copy(data, 0, Data, 0, data.Length);
        }
    }
}
