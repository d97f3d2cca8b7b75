using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>
	/// Attribute value request ( Notification, Indication or Write)
	/// </summary>
	public class HogpdReportReqInd
	{
		/// <summary>
		/// Connection index
		/// </summary>
		public byte Conidx { get; private set; }
		
		/// <summary>
		/// Get/Set attribute value operation
		/// </summary>
		public byte Operation { get; private set; }
		
		/// <summary>
		/// Report information
		/// </summary>
		public HogpdReportInfo Report { get; private set; }
		
		/// <summary>
		/// Decoded attribute value request: two single-byte fields, then report information aligned
		/// to its own boundary.
		/// </summary>
		public HogpdReportReqInd(byte[] data, ref int offset)
		{
			Conidx = Utility.ReadUInt8(data, offset++);
			Operation = Utility.ReadUInt8(data, offset++);
			// After two bytes, offset is already even; the round-up only skips bytes when the
			// alignment exceeds 2.
			offset = ((offset + HogpdReportInfo.Alignment - 1) / HogpdReportInfo.Alignment) * HogpdReportInfo.Alignment;
			Report = new HogpdReportInfo(data, ref offset);
		}
	}
}
