/*
 * Runs GATT service discovery on an open connection and turns the client-side service table into
 * HciService objects, each holding HciCharacteristic objects bound to the remote device. Only
 * entries whose runtime types are GattcService and GattcCharacteristic are converted, and other
 * entries are skipped without error. A characteristic gets a Client Characteristic Configuration
 * descriptor only when discovery found a nonzero CCCD handle. Run returns NOT_CONNECTED for a
 * closed link, LINK_LOSS when the connection drops, and ERROR with the exception for any other
 * failure.
 */
using System;
using System.Collections.Generic;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Hci.Local;
using Talralor.BleLibrary.Hci.Service;
using Talralor.BleLibrary.Service;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Hci.Adapter;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;

namespace Talralor.BleLibrary.Hci.Remote
{
    internal sealed class DiscoverServicesOperation : ConnectionTask
    {
        /// <summary>
        /// Stays null if Run returns before discovery completes. If an exception occurs while
        /// converting, it keeps the services added up to that point.
        /// </summary>
        public List<HciService> Services { get; private set; }

        internal DiscoverServicesOperation(Central central, RemoteDevice remoteDevice) : base(central, remoteDevice)
        {
        }

        public override BleResult Run(IAdapter adapter, out Exception exception, int timeout, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            exception = null;
            try
            {
                // Check connection
                if (Connection.IsDisconnected)
                {
                    return BleResult.BLE_RESULT_NOT_CONNECTED;
                }

                // Discover Services
                IGattcServiceTable gattcServices = Connection.Gattc.ServiceDiscovery(cancellationToken);

                // A new list is made on each run, so results from an earlier run are replaced
                // rather than appended to.
                Services = new List<HciService>();
                foreach (IGattcService gattcService in gattcServices.Services)
                {
                    // The as-cast filters the table, and any service of another implementation
                    // type is left out of Services.
                    GattcService bles = gattcService as GattcService;
                    if (bles != null)
                    {
                        HciService gattService = new HciService(bles);
                        foreach (IGattcCharacteristic bleCharacteristic in bles.Characteristics)
                        {
                            GattcCharacteristic blec = bleCharacteristic as GattcCharacteristic;
                            if (blec != null)
                            {
                                HciCharacteristic gattCharacteristic = new HciCharacteristic(RemoteDevice, blec);

                                // HandleCccd
                                if (blec.HandleCccd != 0)
                                {
                                    // The descriptor is keyed by its type, so a characteristic
                                    // carries at most one CCCD entry, taken from its discovered
                                    // handle.
                                    gattCharacteristic.Descriptors.Add(
                                        DescriptorType.ClientCharacteristicConfiguration,
                                        new HciDescriptor(gattCharacteristic, DescriptorType.ClientCharacteristicConfiguration, blec.HandleCccd));
                                }

                                // Add
                                gattService.AddCharacteristic(gattCharacteristic);
                            }
                        }
                        // The service is added even when none of its characteristics passed the
                        // type check, so it may have no characteristics.
                        Services.Add(gattService);
                    }
                }

                return BleResult.BLE_RESULT_OK;
            }
            catch (ConnectionLostException)
            {
                // The exception out value stays null here, so callers tell a lost link apart by
                // the result code alone.
                return BleResult.BLE_RESULT_LINK_LOSS;
            }
            catch (Exception e)
            {
                exception = e;
                return BleResult.BLE_RESULT_ERROR;
            }
        }

        public override string ToString()
        {
            // Unlike the other operations' ToString, the handle is printed in decimal, so handle
            // 16 shows as "Connection:16".
            return string.Format("Discover Services (Connection:{0})", Connection.Handle);
        }

    }
}
