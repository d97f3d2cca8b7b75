/*
 * Event data for a manager's PeripheralRemoved event, holding the removed peripheral, set once at
 * construction.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
  public class PeripheralRemovedEventArgs<TPeripheral> : EventArgs
  {
    public TPeripheral Peripheral { get; private set; }

    public PeripheralRemovedEventArgs(TPeripheral peripheral)
    {
      this.Peripheral = peripheral;
    }
  }
}
