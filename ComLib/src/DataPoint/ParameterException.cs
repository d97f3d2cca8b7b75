using System;

namespace ComLib.DataPoint
{
    /// <summary>
    /// Thrown when the device refuses a data point request; <see cref="TransmissionStatus"/> tells why.
    /// </summary>
    public class ParameterException : Exception
    {
        public DataPointAddress Address { get; }

        public TransmissionStatus TransmissionStatus { get; }

        public ParameterException(DataPointAddress address, TransmissionStatus status, string message)
            : base(string.Format("{0} ({1}: {2})", message, address, status))
        {
            Address = address;
            TransmissionStatus = status;
        }
    }
}
