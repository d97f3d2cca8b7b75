/*
 * Builds the outgoing report update request: a connection index followed by a HogpdReportInfo
 * record.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class HogpdReportUpdReq : IEncodable
	{
		/// <summary>
		/// Connection index
		/// </summary>
		public byte Conidx { get; private set; }
		
		/// <summary>
		/// Report information
		/// </summary>
		public HogpdReportInfo Report { get; private set; }
		
		public HogpdReportUpdReq(byte conidx, HogpdReportInfo report)
		{
			Conidx = conidx;
			Report = report;
		}
		
		public DataBlock Encode()
		{
			DataBlock encodedData = new DataBlock();
			
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Conidx);
			// Pads after the 1-byte Conidx up to HogpdReportInfo.Alignment; with an alignment of
			// 2, one zero byte goes in and the report starts at byte 2.
			while ((encodedData.Count % HogpdReportInfo.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Report.Encode());
			
			return encodedData;
		}
	}
}
