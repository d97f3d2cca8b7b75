/*
 * Combines key information with a master identifier into one encryption key record. The two parts
 * always appear in the same order: key information first, master identifier second. Encode writes
 * them in that order, and the reading constructor decodes them in that order. A copy constructor
 * builds new parts through their own copy constructors.
 */
using System;
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public class BleGapEncKey : IEncodable
    {
        public BleGapEncInfo EncInfo { get; private set; }
        public BleGapMasterId MasterId { get; private set; }

        public BleGapEncKey()
        {
            // Starts from an empty key with no flags set, together with a default master
            // identifier.
            this.EncInfo = new BleGapEncInfo();
            this.MasterId = new BleGapMasterId();
        }

        public BleGapEncKey(BleGapEncKey source)
        {
            // Builds new part objects from the source, so this key does not share its key
            // information with the source.
            this.EncInfo = new BleGapEncInfo(source.EncInfo);
            this.MasterId = new BleGapMasterId(source.MasterId);
        }

        public BleGapEncKey(BleGapEncInfo encInfo, BleGapMasterId masterId)
        {
            if (encInfo == null)
                throw new ArgumentNullException("encInfo");
            if (masterId == null)
                throw new ArgumentNullException("masterId");

            // Stores the given instances themselves, not copies, so later changes made through
            // them show here.
            this.EncInfo = encInfo;
            this.MasterId = masterId;
        }

        public BleGapEncKey(byte[] data, ref int offset)
        {
            // Order matters: key information consumes 17 bytes and advances offset before the
            // master identifier is read.
            EncInfo = new BleGapEncInfo(data, ref offset);
            MasterId = new BleGapMasterId(data, ref offset);
        }

        public DataBlock Encode()
        {
            return new DataBlock {(IEncodable)this.EncInfo, (IEncodable)this.MasterId};
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            if (EncInfo != null)
                sb.AppendFormat("{0}", EncInfo);
            if (MasterId != null)
            {
                if (sb.Length > 0) sb.Append(" ");
                sb.AppendFormat("{0}", MasterId);
            }

            return sb.ToString();
        }
    }
}
