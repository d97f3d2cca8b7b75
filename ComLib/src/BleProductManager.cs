using System;
using System.Collections.Generic;
using System.Linq;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Local;

namespace ComLib
{
    /// <summary>
    /// Finds the products through the BLE library's central: every advertising report of a product
    /// adds it to <see cref="BleProductList"/> or updates the product already there.
    /// </summary>
    public class BleProductManager : IBleProductManager
    {
        private readonly ICentral central;

        public event EventHandler BleProductListChanged = delegate { };
        public event EventHandler<EventArgs> BluetoothStateChanged = delegate { };

        public BleProductManager(ICentral central)
        {
            // The licence check of BleProductManagerFactory.Create holds for every caller that builds one.
            if (!BleProductManagerFactory.IsUnlocked)
                throw new KeyExpiredException("The product manager is locked: no unlock secret has been verified.");
            this.central = central;
            BleProductList = new List<IBleProduct>();
            central.PeripheralDiscovered += CentralOnPeripheralDiscovered;
            central.BluetoothStateChanged += (s, e) => BluetoothStateChanged(this, e);
        }

        public IList<IBleProduct> BleProductList { get; }

        public bool IsBluetoothDisabled => !IsBluetoothEnabled;

        public bool IsBluetoothEnabled => central.BluetoothState == BluetoothState.On;

        public bool IsScanning { get; private set; }

        /// <summary>
        /// Scans without a service filter: a product in recovery mode advertises the DFU service only.
        /// </summary>
        public void StartScan()
        {
            central.StartScan();
            IsScanning = true;
        }

        public void StopScan()
        {
            central.StopScan();
            IsScanning = false;
        }

        public void Clear()
        {
            StopScan();
            lock (BleProductList)
            {
                BleProductList.Clear();
                BleProductListChanged(this, EventArgs.Empty);
            }
        }

        private void CentralOnPeripheralDiscovered(object sender, PeripheralDiscoveredEventArgs args)
        {
            if (!BleProduct.IsProduct(args.AdvertiseInfoList))
                return;
            lock (BleProductList)
            {
                var product = BleProductList.OfType<BleProduct>().FirstOrDefault(p => p.Uuid == args.Uuid.ToString());
                if (product != null)
                    product.Update(args);
                else
                    BleProductList.Add(new BleProduct(central, args));
                BleProductListChanged(this, EventArgs.Empty);
            }
        }
    }
}
