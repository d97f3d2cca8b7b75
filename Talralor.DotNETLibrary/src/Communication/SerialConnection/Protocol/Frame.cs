/*
 * Holds raw frame bytes in its own array, copied from the caller's whole array or from a slice of
 * it, so later edits to the source leave Data unchanged.
 */
using System;

namespace Talralor.DotNETLibrary.Communication.SerialConnection.Protocol
{
    public class Frame : IFrame
    {
        public byte[] Data { get; private set; }

        public Frame()
        {
            throw new Exception("Not Implemented");
        }

        public Frame(byte[] data)
        {
            Data = new byte[data.Length];
            Array.Copy(data, 0, Data, 0, data.Length);
        }

        /// <summary>
        /// Copies count bytes starting at offset; Array.Copy throws if that range runs past the
        /// buffer.
        /// </summary>
        public Frame(byte[] buffer, int offset, int count)
        {
            Data = new byte[count];
            Array.Copy(buffer, offset, Data, 0, count);
        }
    }
}
