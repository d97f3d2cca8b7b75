/*
 * Carries one received byte buffer to DataReceived handlers; the array reference is stored as
 * given.
 */
using System;

namespace ComLib.Protocol
{
    public class DataReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; }

        public DataReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
