/*
 * Discovers the GATT services of a connected peripheral and rebuilds them as library wrappers. Run
 * gets the service table from the connection's GATT client and keeps only the concrete
 * GattcService and GattcCharacteristic entries. It wraps each characteristic with its peripheral
 * and adds a client characteristic configuration descriptor where a CCCD handle was reported.
 * Callers read the result from Services after Run returns Ok. A lost connection maps to
 * ConnectionLost, and other failures map to Exception, with the exception passed out.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Talralor.Bluetooth.Adapter;
using IAdapter = Talralor.BleLibrary.Adapter.IAdapter;
using Talralor.Bluetooth.Connectivity.Adapter.S132v7;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Nordic.S132v7.Service;
using Talralor.BleLibrary.Service;

namespace Talralor.BleLibrary.Nordic.S132v7.Remote
{
    internal sealed class DiscoverServicesOperation : ConnectionTask
    {
        private readonly IConnection connection;
        private List<ServiceWrapper> services;

        internal DiscoverServicesOperation(Local.Central parent, Peripheral connection) : base(parent, connection)
        {
            this.connection = Connection;
        }

        public List<ServiceWrapper> Services { get => services; private set => services = value; }

        public override BleResult Run(IAdapter host, out Exception exception, int _, CancellationToken forcedCancellationToken = default)
        {
            exception = null;
            try
            {
                if (connection.IsDisconnected)
                {
                    return BleResult.NotConnected;
                }

                var serviceTable = connection.Gattc.ServiceDiscovery(forcedCancellationToken);
                // Services is replaced only after discovery returns. On NotConnected or a thrown
                // discovery it keeps its earlier value, which is null if Run never got this far.
                Services = new List<ServiceWrapper>();
                foreach (IGattcService iService in serviceTable.Services)
                {
                    // Entries of other IGattcService implementations are skipped silently instead
                    // of failing the discovery.
                    if (!(iService is GattcService service))
                    {
                        continue;
                    }

                    ServiceWrapper rservice = new ServiceWrapper(service);
                    foreach (IGattcCharacteristic iCharacteristic in service.Characteristics)
                    {
                        if (!(iCharacteristic is GattcCharacteristic characteristic))
                        {
                            continue;
                        }

                        Characteristic rCharacteristic = new Characteristic(Peripheral, characteristic);
                        // A CCCD handle of zero is treated as no descriptor. Only a nonzero handle
                        // gets an entry keyed by the configuration descriptor type.
                        if (characteristic.HandleCccd != 0)
                        {
                            rCharacteristic.Descriptors.Add(DescriptorType.ClientCharacteristicConfigType,
                                new NordicDescriptor(rCharacteristic, DescriptorType.ClientCharacteristicConfigType,
                                    characteristic.HandleCccd));
                        }

                        rservice.AddCharacteristic(rCharacteristic);
                    }

                    Services.Add(rservice);
                }

                return BleResult.Ok;
            }
            catch (ConnectionLostException)
            {
                return BleResult.ConnectionLost;
            }
            catch (Exception x)
            {
                exception = x;
                return BleResult.Exception;
            }
        }

        public override string ToString()
        {
            // Unlike the disconnect task, this prints the handle in plain decimal.
            return string.Format("Discover Services (Connection:{0})", connection.Handle);
        }
    }
}
