/*
 * Holds the settings a firmware update run reads. These cover a packet receive notification count,
 * a delay after disconnect, the service definitions that count as compatible, and optional
 * callbacks that reboot a peripheral into its bootloader, one synchronous and one async. They also
 * cover the connection parameter set, data length, PHY and ATT MTU to establish. The constructor
 * fills in defaults; every property has a public setter with no validation, so callers adjust an
 * instance after creating it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Service.DFU.Signed
{
    public class DfuOptions
    {
        /// <summary>
        /// Defaults that the constructor copies into the matching properties; as constants, their
        /// values are compiled into any calling code that reads them.
        /// </summary>
        public const int PacketReceiveNotificationCountDefault = 30;
        public const int DelayAfterDisconnectDefault = 0;

        private int recNotifyCount;
        private int delayAfterDisconnect;
        /// <summary>
        /// Left null by the constructor.
        /// </summary>
        private IEnumerable<DfuServiceDefinition> compatibleServices;
        private Func<IPeripheral, CancellationToken, Task<IPeripheral>> rebootToBootloaderAsyncFunc;
        private Func<IPeripheral, CancellationToken, IPeripheral> rebootToBootloaderFunc;
        private ParameterSet establishParameter;
        private DataLengthSet establishDataLength;
        private PhySet establishPhy;
        private int establishAttMtu;

        public int PacketReceiveNotificationCount
        {
            get { return this.recNotifyCount; }
            set { this.recNotifyCount = value; }
        }

        public int DelayAfterDisconnect
        {
            get { return this.delayAfterDisconnect; }
            set { this.delayAfterDisconnect = value; }
        }

        public IEnumerable<DfuServiceDefinition> CompatibleServices
        {
            get { return this.compatibleServices; }
            set { this.compatibleServices = value; }
        }

        /// <summary>
        /// Both reboot callbacks stay null unless set. Each takes the peripheral and a cancellation
        /// token and returns a peripheral; the async one returns it through a Task.
        /// </summary>
        public Func<IPeripheral, CancellationToken, Task<IPeripheral>> RebootToBootloaderAsyncFunc
        {
            get { return this.rebootToBootloaderAsyncFunc; }
            set { this.rebootToBootloaderAsyncFunc = value; }
        }

        public Func<IPeripheral, CancellationToken, IPeripheral> RebootToBootloaderFunc
        {
            get { return this.rebootToBootloaderFunc; }
            set { this.rebootToBootloaderFunc = value; }
        }

        public ParameterSet EstablishParameter
        {
            get { return this.establishParameter; }
            set { this.establishParameter = value; }
        }

        public DataLengthSet EstablishDataLength
        {
            get { return this.establishDataLength; }
            set { this.establishDataLength = value; }
        }

        public PhySet EstablishPhy
        {
            get { return this.establishPhy; }
            set { this.establishPhy = value; }
        }

        public int EstablishAttMtu
        {
            get { return this.establishAttMtu; }
            set { this.establishAttMtu = value; }

        }

        /// <summary>
        /// Each instance gets its own ParameterSet, DataLengthSet and PhySet objects, so changing
        /// those objects on one options instance does not affect another.
        /// </summary>
        public DfuOptions()
        {
            this.PacketReceiveNotificationCount = DfuOptions.PacketReceiveNotificationCountDefault;
            this.DelayAfterDisconnect = DfuOptions.DelayAfterDisconnectDefault;
            this.CompatibleServices = null;
            this.EstablishParameter = new ParameterSet(12, 0, 100);
            this.EstablishDataLength = new DataLengthSet(251, 251);
            // Both PHY arguments default to Le1M.
            this.EstablishPhy = new PhySet(Phy.Le1M, Phy.Le1M);
            this.EstablishAttMtu = 247;
        }
    }
}
