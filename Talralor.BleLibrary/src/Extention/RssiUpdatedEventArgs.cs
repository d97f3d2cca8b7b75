/*
 * Event data for RssiUpdated, carrying the new RSSI value fixed at construction.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
  public class RssiUpdatedEventArgs : EventArgs
  {
    public int Rssi { get; private set; }

    public RssiUpdatedEventArgs(int rssi)
    {
      this.Rssi = rssi;
    }
  }
}
