/*
 * Encodes an advertising-data update. After the air operation, it writes the advertising data and
 * then the scan response, each as a one-byte length followed by its data array, with zero padding
 * before each array.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmUpdateAdvertiseDataCmd : IEncodable
    {
        public GapmAirOperation Operation { get; private set; }
        public byte AdvDataLen { get; private set; }
        public AdvDataArray AdvData { get; private set; }
        public byte ScanRspDataLen { get; private set; }
        public ScanRspDataArray ScanRspData { get; private set; }

        public GapmUpdateAdvertiseDataCmd(GapmAirOperation operation, byte advDataLen, AdvDataArray advData, byte scanRspDataLen, ScanRspDataArray scanRspData)
        {
            Operation = operation;
            AdvDataLen = advDataLen;
            AdvData = advData;
            ScanRspDataLen = scanRspDataLen;
            ScanRspData = scanRspData;
        }

        public DataBlock Encode()
        {
            var b = new DataBlock();
            while (b.Count % GapmAirOperation.Alignment != 0) b.Add((byte) 0);

            b.Add(Operation.Encode());
            while (b.Count % 1 != 0) b.Add((byte) 0);

            // Both length bytes are written as passed in. Nothing here computes them from the
            // arrays, so the caller keeps each length and its array in step.
            b.Add(AdvDataLen);
            while (b.Count % AdvDataArray.Alignment != 0) b.Add((byte) 0);

            b.Add(AdvData.Encode());
            while (b.Count % 1 != 0) b.Add((byte) 0);

            b.Add(ScanRspDataLen);
            while (b.Count % ScanRspDataArray.Alignment != 0) b.Add((byte) 0);

            b.Add(ScanRspData.Encode());
            return b;
        }
    }
}
