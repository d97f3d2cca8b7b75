using Talralor.Bluetooth.Connectivity.S132v5.L2cap;

namespace Talralor.Bluetooth.Connectivity.S132v5.L2cap
{
    /// <summary>
    /// L2CAP channel setup parameters.
    /// </summary>
    public class BleL2capChSetupParams : IEncodable
    {
        /// <summary>
        /// Rx parameters of this L2CAP channel.
        /// </summary>
        public BleL2capChRxParams RxParams
        {
            get;
            set;
        }

        /// <summary>
        /// LE Protocol/Service Multiplexer.
        /// </summary>
        public ushort LePsm
        {
            get;
            set;
        }

        /// <summary>
        /// Status code indicating why the L2CAP channel setup is rejected.
        /// </summary>
        public BleL2capChStatusCodes Status
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BleL2capChSetupParams()
        {
            // Each instance gets its own Rx parameter object, so changing one setup's RxParams
            // never affects another setup.
            RxParams = new BleL2capChRxParams();
            LePsm = 0;
            // Success is the default, meaning the setup carries no rejection reason.
            Status = BleL2capChStatusCodes.BLE_L2CAP_CH_STATUS_CODE_SUCCESS;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="rxParams">Rx parameters of this L2CAP channel.</param>
        /// <param name="lePsm">LE Protocol/Service Multiplexer.</param>
        /// <param name="status">Status code indicating why the L2CAP channel setup is rejected.</param>
        public BleL2capChSetupParams(BleL2capChRxParams rxParams, ushort lePsm, BleL2capChStatusCodes status)
        {
            RxParams = rxParams;
            LePsm = lePsm;
            Status = status;
        }

        /// <summary>
        /// Encodes the parameters into a C structure.
        /// </summary>
        /// <returns>C structure with parameters.</returns>
        public DataBlock Encode()
        {
            // RxParams is nested first, so its whole structure, fixed fields included, comes
            // before LePsm. Status is narrowed to ushort to match the 16-bit field.
            return new DataBlock()
            {
                RxParams,
                LePsm,
                (ushort)Status
            };
        }

        ///<inheritdoc/>
        public override string ToString()
        {
            return $"RX Params:{RxParams} LePsm:{LePsm} Status:{Status}";
        }
    }
}
