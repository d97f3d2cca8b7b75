/*
 * Exception that carries an HciErrorCode status alongside its message, readable through Status.
 */
using System;

namespace Talralor.Bluetooth.Core.Hci
{
    public class HciStatusException : Exception
    {
        private readonly HciErrorCode _status;

        public HciErrorCode Status
        {
            get { return _status; }
        }

        public HciStatusException(string message, HciErrorCode status) : base(message)
        {
            _status = status;
        }
    }
}
