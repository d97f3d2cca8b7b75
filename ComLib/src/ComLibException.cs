using System;

namespace ComLib
{
    /// <summary>
    /// Error causer which will be mapped to <see cref="TransmissionStatus"/>
    /// </summary>
    public enum ComLibCause
    {
        /// <summary>
        /// A timeout occurred during transmission.
        /// </summary>
        Timeout,
        
        /// <summary>
        /// The DataPointService is not found on the device while reading/writing DataPoints.
        /// </summary>
        ServiceNotFound,
        
        /// <summary>
        /// A disconnect occurred during transmission
        /// </summary>
        Disconnected,
        
        /// <summary>
        /// Any other error
        /// </summary>
        Unknown,
        
        /// <summary>
        /// The transaction has been cancelled via <see cref="System.Threading.CancellationToken"/>.
        /// </summary>
        Cancelled
    }

    /// <summary>
    /// Exception which is thrown for <see cref="System.Threading.Tasks.Task"/> ableProductManagerEx.
    /// </summary>
    public class ComLibException : Exception
    {
        /// <summary>
        /// Exception which is thrown for <see cref="System.Threading.Tasks.Task"/> ableProductManagerEx.
        /// </summary>
        /// <param name="cause">Error cause.</param>
        /// <param name="message">Error description.</param>
        public ComLibException(ComLibCause cause, string message) : base(message)
        {
            // Lets callers map the failure to a transmission status without parsing the message.
            Cause = cause;
        }
        
        /// <summary>
        /// Cause of the error.
        /// </summary>
        public ComLibCause Cause { get; }
    }
}
