/*
 * Event data holding one peripheral of any type, set only through the constructor.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
    class PeripheralDisposedEventArgs<TPeripheral> : EventArgs
    {
        public TPeripheral Peripheral { get; private set; }

        public PeripheralDisposedEventArgs(TPeripheral peripheral)
        {
            Peripheral = peripheral;
        }
    }
}
