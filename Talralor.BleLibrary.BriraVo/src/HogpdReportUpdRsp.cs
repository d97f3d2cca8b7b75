/*
 * Decodes the two-byte update response, Conidx then Status, and moves the caller's offset on by 2.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class HogpdReportUpdRsp
	{
		/// <summary>
		/// Connection index
		/// </summary>
		public byte Conidx { get; private set; }
		
		/// <summary>
		/// Status
		/// </summary>
		public byte Status { get; private set; }
		
		public HogpdReportUpdRsp(byte[] data, ref int offset)
		{
			Conidx = Utility.ReadUInt8(data, offset++);
			Status = Utility.ReadUInt8(data, offset++);
		}
	}
}
