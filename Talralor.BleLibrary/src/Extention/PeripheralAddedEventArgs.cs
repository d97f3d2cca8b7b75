/*
 * Generic event data holding one peripheral of any type TPeripheral, fixed at construction through
 * a private setter; no type constraint applies, and a null or default value is stored as given.
 */
using System;

namespace Talralor.BleLibrary.Extention
{
    public class PeripheralAddedEventArgs<TPeripheral> : EventArgs
    {
        #region Fields

        private TPeripheral peripheral;

        #endregion

        #region Properties

        public TPeripheral Peripheral
        {
            get { return this.peripheral; }
            private set { this.peripheral = value; }
        }

        #endregion

        #region Constructors

        public PeripheralAddedEventArgs(TPeripheral peripheral)
        {
            this.Peripheral = peripheral;
        }

        #endregion
    }
}
