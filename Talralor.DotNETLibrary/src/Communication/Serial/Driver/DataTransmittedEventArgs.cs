/*
 * Payload for sent bytes that copies them into a new array, so the sender may reuse its buffer
 * afterwards.
 */
using System;

namespace Talralor.DotNETLibrary.Communication.Serial.Driver
{
    public class DataTransmittedEventArgs : EventArgs
    {
        private readonly byte[] data;

        public byte[] Data
        {
            get { return this.data; }
        }

        public DataTransmittedEventArgs(byte[] buffer, int offset, int count)
        {
            this.data = new byte[count];
            Array.Copy(buffer, offset, Data, 0, count);
        }

        /// <summary>
        /// Whole-array form copies every element, so an empty array gives an empty Data.
        /// </summary>
        public DataTransmittedEventArgs(byte[] data)
        {
            this.data = new byte[data.Length];
            Array.Copy(data, 0, Data, 0, data.Length);
        }
    }
}
