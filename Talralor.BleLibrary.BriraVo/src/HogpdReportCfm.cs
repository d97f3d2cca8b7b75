namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class HogpdReportCfm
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
		/// Status
		/// </summary>
		public byte Status { get; private set; }
		
		/// <summary>
		/// Report information
		/// </summary>
		public HogpdReportInfo Report { get; private set; }
		
		/// <summary>
		/// Reads three single-byte fields, then the report information aligned to
		/// HogpdReportInfo.Alignment.
		/// </summary>
		public HogpdReportCfm(byte[] data, ref int offset)
		{
			Conidx = Utility.ReadUInt8(data, offset++);
			Operation = Utility.ReadUInt8(data, offset++);
			Status = Utility.ReadUInt8(data, offset++);
			// Rounds offset up to the next multiple of the alignment, e.g. offset 3 with alignment
			// 2 becomes 4, so one padding byte is skipped before the report.
			offset = ((offset + HogpdReportInfo.Alignment - 1) / HogpdReportInfo.Alignment) * HogpdReportInfo.Alignment;
			Report = new HogpdReportInfo(data, ref offset);
		}
	}
}
