namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>
	/// HOGP client enable confirmation.
	/// </summary>
	public class HogprhEnableRsp
	{
		/// <summary>
		/// Status
		/// </summary>
		public byte Status { get; private set; }
		
		/// <summary>
		/// Number of bonded HID services at peer device
		/// </summary>
		public byte HidsNb { get; private set; }
		
		/// <summary>
		/// HID instances list
		/// </summary>
		public HogprhContentArray Hids { get; private set; }
		
		/// <summary>
		/// Decodes status, the HID service count, then the fixed-size aligned array of service
		/// entries.
		/// </summary>
		public HogprhEnableRsp(byte[] data, ref int offset)
		{
			Status = Utility.ReadUInt8(data, offset++);
			HidsNb = Utility.ReadUInt8(data, offset++);
			// Two bytes are read before the array, so reaching an alignment of 4 skips two padding
			// bytes.
			offset = ((offset + HogprhContentArray.Alignment - 1) / HogprhContentArray.Alignment) * HogprhContentArray.Alignment;
			Hids = new HogprhContentArray(data, ref offset);
		}
	}
}
