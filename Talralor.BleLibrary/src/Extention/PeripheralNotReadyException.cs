/*
 * Parameterless exception type; only its type carries meaning, with no message or data.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
  public class PeripheralNotReadyException : Exception
  {
    public PeripheralNotReadyException()
    {
    }
  }
}
