using System;

// ReSharper disable CheckNamespace
namespace Talralor.BleLibrary.Extention
// ReSharper restore CheckNamespace
{
    /// <summary>
    ///     Event arguments for the <see cref="BleCentral.EstablishFailed" /> event.
    /// </summary>
    public class EstablishFailedEventArgs : EventArgs
    {
        /// <summary>
        ///     Gets the cause of the failure.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        ///     A value indicating the cause of the failure if possible; otherwise <see cref="BleResult.Unknown" />.
        /// </summary>
        public BleResult Result
        {
            get
            {
                // The type check is exact, so a subclass of BleException reports Unknown rather
                // than its own Result. A null Exception makes this getter throw a
                // NullReferenceException.
                return Exception.GetType() == typeof (BleException) ? ((BleException) Exception).Result : BleResult.Unknown;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EstablishFailedEventArgs" /> class.
        /// </summary>
        /// <param name="exception">The cause of the failure.</param>
        public EstablishFailedEventArgs(Exception exception)
        {
            // No null check is made here. Callers must pass the failure cause, because Result
            // dereferences it on every read.
            Exception = exception;
        }
    }
}
