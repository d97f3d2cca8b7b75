namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>
	/// Information from peer device HOGP database.
	/// </summary>
	public class HogprhReadInfoRsp
	{
		/// <summary>
		/// Status
		/// </summary>
		public byte Status { get; private set; }
		
		/// <summary>
		/// Read information type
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
		/// Peer device HOGP database.
		/// </summary>
		public HogprhData Data { get; private set; }
		
		/// <summary>
		/// Four header bytes, then the database value aligned to HogprhData.Alignment.
		/// </summary>
		public HogprhReadInfoRsp(byte[] data, ref int offset)
		{
			Status = Utility.ReadUInt8(data, offset++);
			Info = Utility.ReadUInt8(data, offset++);
			HidIdx = Utility.ReadUInt8(data, offset++);
			ReportIdx = Utility.ReadUInt8(data, offset++);
			// After four bytes, the offset is already aligned for alignments of 1, 2 or 4; only a
			// larger alignment skips bytes.
			offset = ((offset + HogprhData.Alignment - 1) / HogprhData.Alignment) * HogprhData.Alignment;
			Data = new HogprhData(data, ref offset);
		}
	}
}
