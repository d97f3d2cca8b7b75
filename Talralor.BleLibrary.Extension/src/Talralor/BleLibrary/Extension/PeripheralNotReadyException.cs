/*
 * Parameterless exception type carrying no message or extra data.
 */
using System;

namespace Talralor.BleLibrary.Extension
{
    public class PeripheralNotReadyException : Exception
    {
        public PeripheralNotReadyException()
        {
        }
    }
}
