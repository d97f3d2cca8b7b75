using System;
using ComLib.DataPoint;

namespace ComLib
{
    /// <summary>
    /// A data point the product notified (<see cref="IBleProduct.ParameterChanged"/>).
    /// </summary>
    public class ParameterChangedEventArgs : EventArgs
    {
        public IDataPoint DataPoint { get; }

        public ParameterChangedEventArgs(IDataPoint dataPoint)
        {
            DataPoint = dataPoint;
        }
    }

    public class RssiUpdatedEventArgs : EventArgs
    {
        public int Rssi { get; }

        public RssiUpdatedEventArgs(int rssi)
        {
            Rssi = rssi;
        }
    }

    public class SensorStateChangedEventArgs : EventArgs
    {
        public byte SensorState { get; }

        public SensorStateChangedEventArgs(byte sensorState)
        {
            SensorState = sensorState;
        }
    }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionState OldState { get; }

        public ConnectionState NewState { get; }

        public ConnectionStateChangedEventArgs(ConnectionState oldState, ConnectionState newState)
        {
            OldState = oldState;
            NewState = newState;
        }
    }

    /// <summary>
    /// A write of <see cref="IDataPointWriteQueue"/> that failed.
    /// </summary>
    public class CommunicationErrorOccuredEventArgs : EventArgs
    {
        public IDataPoint DataPoint { get; }

        public Exception Exception { get; }

        public CommunicationErrorOccuredEventArgs(IDataPoint dataPoint, Exception exception)
        {
            DataPoint = dataPoint;
            Exception = exception;
        }
    }
}
