using System;

namespace Talralor.BleLibrary.Extension
{
    /// <summary>
    /// Contains all information about the event "PeripheralAdded" of the PeripheralManger.
    /// </summary>
    public class PeripheralAddedEventArgs<TPeripheral> : EventArgs 
    {
        #region Fields

        /// <summary>
        /// The managed peripheral that was added.
        /// </summary>
        private TPeripheral peripheral;
        #endregion

        #region Properties

        /// <summary>
        /// The managed peripheral that was added.
        /// </summary>
        public TPeripheral Peripheral 
        {
            get 
            {
                return peripheral;
            }
            private set
            {
                peripheral = value;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Sets all event arguments.
        /// </summary>
        /// <param name="peripheral">
        /// The peripheral that was added.
        /// </param>
        public PeripheralAddedEventArgs( TPeripheral peripheral )
        {
            // The reference is stored as given; the peripheral is not copied, so handlers see
            // later changes to its state.
            Peripheral = peripheral;
        }
        #endregion
    }
}
