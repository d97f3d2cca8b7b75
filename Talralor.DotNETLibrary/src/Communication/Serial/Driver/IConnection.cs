/*
 * Contract for a disposable byte-level connection that is opened, sends bytes with TransmitData,
 * reports received and sent bytes and closure through events, and exposes an instance name and a
 * log.
 */
using System;
using Talralor.DotNETLibrary.Log;

namespace Talralor.DotNETLibrary.Communication.Serial.Driver
{
    public interface IConnection : IDisposable
    {
        string InstanceName { get; }
        bool IsOpen { get; }
        int TransmitTimeout { get; set; }
        int PropagationDelay { get; set; }
        ILog Log { get; }

        event EventHandler<DataReceivedEventArgs> DataReceived;
        event EventHandler<DataTransmittedEventArgs> DataTransmitted;
        event EventHandler<EventArgs> Closed;

        void Open();
        void Close();
        void TransmitData(byte[] buffer, int offset, int count);
    }
}
