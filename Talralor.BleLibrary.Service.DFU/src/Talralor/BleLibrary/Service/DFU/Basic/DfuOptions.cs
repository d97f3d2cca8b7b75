/*
 * Holds settings a caller sets for a DFU run. The constructor applies a packet receive
 * notification count of 5, an initial-connect delay of 0 and no compatible services, while
 * RebootToBootloaderAsyncFunc starts unset and, when set, maps a peripheral to a task that yields
 * a peripheral.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.Service.DFU.Basic
{

    public class DfuOptions

    {

        public const int PacketReceiveNotificationCountDefault = 5;

        public const int DelayAfterInitialConnectDefault = 0;



        public int PacketReceiveNotificationCount { get; set; }



        public int DelayAfterInitialConnect { get; set; }



        public IEnumerable<DfuServiceDefinition> CompatibleServices { get; set; }



        public Func<IPeripheral, Task<IPeripheral>> RebootToBootloaderAsyncFunc { get; set; }



        public DfuOptions()

        {

            PacketReceiveNotificationCount = PacketReceiveNotificationCountDefault;

            DelayAfterInitialConnect = DelayAfterInitialConnectDefault;

            CompatibleServices = null;

        }

    }

}
