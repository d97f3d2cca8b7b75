/*
 * Event data carrying the peripheral taken out of a PeripheralManager list, which is already
 * disposed when DisposePeripheralOnRemove is set.
 */
using System;

namespace Talralor.BleLibrary.Extension
{
    public class PeripheralRemovedEventArgs<TPeripheral> : EventArgs
    {
        public TPeripheral Peripheral { get; private set; }

        public PeripheralRemovedEventArgs(TPeripheral peripheral)
        {
            Peripheral = peripheral;
        }
    }
}
