/*
 * Declares a connectable peripheral built on the advertisement view, with a lifecycle of
 * Establish, Teardown and Update calls. Each call comes in a blocking form and a Task-returning
 * form that take a cancellation token. Settable timeouts and link parameters are grouped
 * alongside. EstablishSteps names the stages that EstablishOrder holds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Extension
{
    public enum EstablishSteps
    {
        ServiceDiscovery,
        DataLength,
        AttMtu,
        Phy,
        ConnectionParameter
    }

    public interface IBasicPeripheral : IManagedPeripheral
    {
        int ConnectionRssiIntervalDefault { get; }
        PeripheralState State { get; }
        int ConnectionRssi { get; set; }
        int ConnectTimeout { get; set; }
        /// <summary>
        /// Has no setter, so callers change the order by editing the returned list rather than
        /// replacing it.
        /// </summary>
        List<EstablishSteps> EstablishOrder { get; }
        int DiscoverServicesTimeout { get; set; }
        int DisconnectTimeout { get; set; }
        int ConnectionRssiInterval { get; set; }
        bool EstablishServiceDiscovery { get; set; }
        ParameterSet EstablishParameter { get; set; }
        DataLengthSet EstablishDataLength { get; set; }
        PhySet EstablishPhy { get; set; }
        int EstablishAttMtu { get; set; }

        event EventHandler<PeripheralStateChangedEventArgs> StateChanged;
        event EventHandler<RssiUpdatedEventArgs> ConnectionRssiUpdated;

        /// <summary>
        /// The token defaults to CancellationToken.None, so a call made without one cannot be
        /// cancelled.
        /// </summary>
        void Establish(CancellationToken token = default(CancellationToken));
        Task EstablishAsync(CancellationToken token = default(CancellationToken));
        void Teardown(CancellationToken token = default(CancellationToken));
        Task TeardownAsync(CancellationToken token = default(CancellationToken));
        void Update(UpdateSetup updateSetup, CancellationToken token = default(CancellationToken));
        Task UpdateAsync(UpdateSetup updateSetup, CancellationToken token = default(CancellationToken));
    }
}
