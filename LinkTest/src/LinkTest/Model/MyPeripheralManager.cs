using Talralor.BleLibrary.Extension;
using Talralor.BleLibrary.Local;

namespace LinkTest.Model
{
    /// <summary>
    /// Keeps the peripherals the central discovers as <see cref="MyEnhancedPeripheral"/>s.
    /// </summary>
    public class MyPeripheralManager : PeripheralManager<MyEnhancedPeripheral>
    {
        public MyPeripheralManager(ICentral central)
            : base(central, (peripheral, advertiseInfoList, rssi, isConnectable) => new MyEnhancedPeripheral(peripheral, advertiseInfoList, rssi, isConnectable))
        {
        }

        /// <summary>
        /// A peripheral that is not seen any more is dropped only while it has no link.
        /// </summary>
        protected override bool CheckRemove(MyEnhancedPeripheral peripheral)
        {
            return peripheral.State == PeripheralState.Idle;
        }
    }
}
