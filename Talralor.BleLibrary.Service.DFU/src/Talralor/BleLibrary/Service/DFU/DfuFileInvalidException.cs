/*
 * Exception for a rejected DFU file, carrying only a message text.
 */
using System;

namespace Talralor.BleLibrary.Service.DFU
{
    public class DfuFileInvalidException : Exception
    {
        public DfuFileInvalidException(string message) : base(message)
        { }
    }
}
