/*
 * Pairs a connection's security mode and level with its encryption key size, built either from
 * values or by decoding two bytes: one packed mode/level byte, then the key size. ToString shows
 * the key size only when it is nonzero.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public class BleGapConnSec
    {
        public byte EncrKeySize { get; private set; }

        public BleGapConnSecMode SecMode { get; private set; }

        public BleGapConnSec(BleGapConnSecMode mode, byte keySize)
        {
            SecMode = mode;
            EncrKeySize = keySize;
        }

        public BleGapConnSec(byte[] data, ref int offset)
        {
            // The mode byte comes first; its constructor advances offset by one before the key
            // size byte is read.
            SecMode = new BleGapConnSecMode(data, ref offset);
            EncrKeySize = data[offset++];
        }

        public override string ToString()
        {
            if (EncrKeySize > 0)
                return string.Format("Mode:{0} Level:{1} Key Size:{2}",
                    SecMode.Mode, SecMode.Level, EncrKeySize);

            return string.Format("Mode:{0} Level:{1}", SecMode.Mode, SecMode.Level);
        }

        public override bool Equals(object obj)
        {
            var comparisonObj = obj as BleGapConnSec;
            // Needs the exact same runtime type, then compares the key size and delegates the mode
            // comparison to BleGapConnSecMode.Equals.
            if (comparisonObj == null || !(obj.GetType() == GetType()))
                return false;

            return this.EncrKeySize == comparisonObj.EncrKeySize && this.SecMode.Equals(comparisonObj.SecMode);
        }
    }
}
