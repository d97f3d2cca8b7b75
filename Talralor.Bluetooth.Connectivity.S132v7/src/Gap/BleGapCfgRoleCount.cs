/*
 * Configuration entry that gives role counts, encoded as five single bytes. The order is
 * advertising sets, peripheral roles, central roles, central security count, and then the QoS
 * survey flag as 1 or 0.
 */
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    public class BleGapCfgRoleCount
        : BleCfg
    {
        public byte AdvSetCount { get; set; }
        public byte PeriphRoleCount { get; set; }
        public byte CentralRoleCount { get; set; }
        public byte CentralSecCount { get; set; }
        public bool QosChannelSurveyRoleAvailable { get; set; }

        /// <summary>
        /// Defaults are one advertising set, one peripheral, three centrals, one central security
        /// slot, and the survey role off.
        /// </summary>
        public BleGapCfgRoleCount()
        {
            AdvSetCount = 1;
            PeriphRoleCount = 1;
            CentralRoleCount = 3;
            CentralSecCount = 1;
            QosChannelSurveyRoleAvailable = false;
        }

        public override DataBlock Encode()
        {
            return new DataBlock()
            {
                AdvSetCount,
                PeriphRoleCount,
                CentralRoleCount,
                CentralSecCount,
                QosChannelSurveyRoleAvailable ? (byte)1 : (byte)0
            };
        }
    }
}
