namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>
	/// Request information from peer device database.
	/// </summary>
	public class HogprhReadInfoReq : IEncodable
	{
		/// <summary>
		/// Information requested
		/// </summary>
		public byte Info { get; private set; }
		
		/// <summary>
		/// HID instance index
		/// </summary>
		public byte HidIdx { get; private set; }
		
		/// <summary>
		/// Report index
		/// </summary>
		public byte ReportIdx { get; private set; }
		
		/// <summary>
		/// Three single-byte fields; Info selects which database value the peer returns.
		/// </summary>
		public HogprhReadInfoReq(byte info, byte hidIdx, byte reportIdx)
		{
			Info = info;
			HidIdx = hidIdx;
			ReportIdx = reportIdx;
		}
		
		/// <summary>
		/// All fields are bytes, so the encoding is always exactly three bytes with no padding.
		/// </summary>
		public DataBlock Encode()
		{
			DataBlock encodedData = new DataBlock();
			
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Info);
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(HidIdx);
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(ReportIdx);
			
			return encodedData;
		}
	}
}
