/*
 * Common base for BLE operations that target one characteristic of a peripheral. It passes the
 * connection, central, timeout and cancellation token on to BleOperation and keeps the
 * NativeCharacteristic, which subclasses such as the notification operations read through
 * UuidCharacteristic.
 */
using Talralor.BleLibrary;
using CoreBluetooth;
using System.Threading;

namespace App.BleOperations
{
    internal abstract class CharacteristicOperation
        : BleOperation
    {
        /// <summary>
        /// the characteristic to work with
        /// </summary>
        private NativeCharacteristic myUuidCharacteristic;

        /// <summary>
        /// the characteristic to work with
        /// </summary>
        public NativeCharacteristic UuidCharacteristic
        {
            get
            {
                return myUuidCharacteristic;
            }
            private set
            {
                myUuidCharacteristic = value;
            }
        }


        protected CharacteristicOperation (
        PeripheralConnection connection,
        CentralManager central,
        NativeCharacteristic uuidCharacteristic,
        int timeout,
        CancellationToken cancellationToken)
        : base(connection, central, timeout, cancellationToken)
        {
            // The setter is private, so the target characteristic is fixed here for the
            // operation's lifetime and subclasses can only read it.
            this.UuidCharacteristic = uuidCharacteristic;
        }
    }
}
