/*
 * Event data with no fields; raising the event alone signals an update started.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
  public class UpdateStartedEventArgs : EventArgs
  {
    public UpdateStartedEventArgs()
    {
    }
  }
}
