/*
 * Exception carrying the SmpPairingFailedReason for a failed pairing; the single-argument
 * constructor leaves the message to the Exception default, while the other takes a message.
 */
using System;

namespace Talralor.Bluetooth.Core.Smp
{
    public class SmpPairingFailedException : Exception
    {
        private readonly SmpPairingFailedReason _reason;

        public SmpPairingFailedReason Reason
        {
            get { return _reason; }
        }

        public SmpPairingFailedException(SmpPairingFailedReason reason)
        {
            _reason = reason;
        }

        public SmpPairingFailedException(SmpPairingFailedReason reason, string message)
            : base(message)
        {
            _reason = reason;
        }
    }
}
