using System;
using System.Collections.Generic;

namespace ComLib
{
    /// <summary>
    /// Bluetooth Low Energy DataPointService reads/writes data points and handles event storage over GATT.
    /// </summary>
    public interface IBleProductManager
    {
        #region [Properties]

        /// <summary>
        /// Discovered <see cref="IBleProduct"/> list.
        /// </summary>
        IList<IBleProduct> BleProductList { get; }

        /// <summary>
        /// True, if device has no BLE support.
        /// </summary>
        bool IsBluetoothDisabled { get; }

        /// <summary>
        /// True, if device has BLE support.
        /// </summary>
        bool IsBluetoothEnabled { get; }

        /// <summary>
        /// True, if <see cref="BleProductList"/> is being updated (BLE scan in progress).
        /// </summary>
        bool IsScanning { get; }

        #endregion

        #region [Events]

        /// <summary>
        /// Raised when <see cref="BleProductList"/> was updated ot BLE scan in progress.
        /// </summary>
        event EventHandler BleProductListChanged;

        /// <summary>
        /// Raised when BLE state changed (<see cref="IsBluetoothEnabled"/> and <see cref="IsBluetoothDisabled"/>
        /// </summary>
        event EventHandler<EventArgs> BluetoothStateChanged;

        #endregion

        #region [Methods]

        /// <summary>
        /// Start BLE advertising scan and discover the product list.
        /// </summary>
        void StartScan();

        /// <summary>
        /// Stop active BLE advertising scan.
        /// </summary>
        void StopScan();

        /// <summary>
        /// Clear BLE product list and stop active BLE scan
        /// </summary>
        void Clear();

        #endregion
    }
 }
