/*
 * Event data with no fields; raising the event alone signals an update succeeded.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
  public class UpdateSucceededEventArgs : EventArgs
  {
    public UpdateSucceededEventArgs()
    {
    }
  }
}
