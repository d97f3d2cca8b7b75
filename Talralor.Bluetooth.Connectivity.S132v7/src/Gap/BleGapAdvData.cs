/*
 * Pairs advertising data with scan response data so both travel as one unit. The buffer
 * constructor reads the advertising block first and the scan response block second from the same
 * offset, and Encode writes them in that same order.
 */
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    public class BleGapAdvData : IEncodable
    {
        public BleData AdvData { get; set; }
        public BleData ScanRspData { get; set; }

        public BleGapAdvData()
        {
            AdvData = new BleData();
            ScanRspData = new BleData();
        }

        /// <summary>
        /// A null array yields an empty BleData, so neither property is left null.
        /// </summary>
        public BleGapAdvData(byte[] advData, byte[] scanRespData)
        {
            AdvData = advData != null ? new BleData(advData) : new BleData();
            ScanRspData = scanRespData != null ? new BleData(scanRespData) : new BleData();
        }

        public BleGapAdvData(byte[] data, ref int offset)
        {
            AdvData = new BleData(data, ref offset);
            ScanRspData = new BleData(data, ref offset);
        }

        public DataBlock Encode()
        {
            return new DataBlock()
            {
                AdvData,
                ScanRspData
            };
        }
    }
}
