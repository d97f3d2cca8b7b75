/*
 * Disposable byte link that transmits data, raises DataReceived for incoming data and states
 * MaxDataLength.
 */
using System;

namespace ComLib.Protocol
{
    public interface IDataExchange : IDisposable
    {
        event EventHandler<DataReceivedEventArgs> DataReceived;

        int MaxDataLength { get; }

        void InitializeDataExchange();

        void Transmit(byte[] data);
    }
}
