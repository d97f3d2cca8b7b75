using Talralor.BleLibrary.Extension;
using Talralor.BleLibrary.Remote;

namespace LinkTest.Model
{
    /// <summary>
    /// A peripheral of the link test: its mode says whether it is connected (Active: the link is
    /// established) or left alone (Inactive: the link is torn down).
    /// </summary>
    public class MyEnhancedPeripheral : BasicPeripheral
    {
        private PeripheralMode mode;

        public MyEnhancedPeripheral(IPeripheral peripheral, AdvertiseInfoList advertiseInfoList, int rssi, bool isConnectable)
            : base(peripheral, advertiseInfoList, rssi, isConnectable)
        {
            mode = PeripheralMode.Inactive;
        }

        /// <summary>
        /// Setting Active establishes the link and setting Inactive tears it down, both before the
        /// setter returns; a failure is thrown to the caller. Manual leaves the link as it is.
        /// </summary>
        public PeripheralMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                if (value == PeripheralMode.Active)
                {
                    Establish();
                }
                else if (value == PeripheralMode.Inactive)
                {
                    Teardown();
                }
            }
        }
    }
}
