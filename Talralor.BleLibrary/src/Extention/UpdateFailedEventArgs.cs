/*
 * Event data for UpdateFailed that keeps the failure exception and derives a BleResult from it on
 * each read.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
  public class UpdateFailedEventArgs : EventArgs
  {
    public Exception Exception { get; private set; }

    public BleResult Result
    {
      get
      {
        // Exact type match: an exception derived from BleException is not unwrapped and yields
        // Unknown.
        if (this.Exception.GetType() == typeof(BleException))
        {
          return ((BleException)this.Exception).Result;
        }
        else
        {
          return BleResult.Unknown;
        }
      }
    }

    public UpdateFailedEventArgs(Exception exception)
    {
      this.Exception = exception;
    }
  }
}
