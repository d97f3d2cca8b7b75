/*
 * Event data with no fields; raising the event alone signals teardown started.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
  public class TeardownStartedEventArgs : EventArgs
  {
    public TeardownStartedEventArgs()
    {
    }
  }
}
