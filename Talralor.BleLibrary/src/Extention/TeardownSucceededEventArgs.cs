/*
 * Event data with no fields; raising the event alone signals teardown succeeded.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
  public class TeardownSucceededEventArgs : EventArgs
  {
    public TeardownSucceededEventArgs()
    {
    }
  }
}
