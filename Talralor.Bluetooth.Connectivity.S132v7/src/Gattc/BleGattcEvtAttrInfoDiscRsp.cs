using System.Collections.Generic;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    /// <summary>
    /// Attribute info discovery response: a count, one format byte shared by all entries, then the
    /// entries.
    /// </summary>
    public class BleGattcEvtAttrInfoDiscRsp : BleGattcEvtStatus
    {
        public List<BleGattcAttrInfo> AttrInfos { get; private set; }

        public BleGattcEvtAttrInfoDiscRsp(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            var attrInfoCount = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            var attrInfoFormat = (BleGattcAttrInfoFormat)data[offset++];
            // The count only sets the list capacity; every entry is still read in sequence through
            // the shared offset.
            AttrInfos = new List<BleGattcAttrInfo>(attrInfoCount);
            for (var i = 0; i < attrInfoCount; i++)
            {
                // Each entry moves the offset forward, so the entries must be read in order.
                AttrInfos.Add(new BleGattcAttrInfo(data, ref offset, attrInfoFormat));

            }
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("GATT Status:{0}", GattStatus);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Error Handle:{0}", ErrorHandle);
            // The attribute list is only added to the log text when it is non-empty.
            if (AttrInfos.Count > 0)
            {
                var sb2 = new StringBuilder();
                for (var i = 0; i < AttrInfos.Count; i++)
                {
                    if (i != 0)
                        sb2.Append(" / ");
                    sb2.Append(AttrInfos[i]);
                }
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.AppendFormat("Attribute Infos:{0}", sb2.ToString());
            }
            return sb.ToString();
        }
    }
}
