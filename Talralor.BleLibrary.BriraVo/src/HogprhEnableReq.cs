namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>
	/// Enables HOGP client
	/// </summary>
	public class HogprhEnableReq : IEncodable
	{
		/// <summary>
		/// Connection type 
		/// </summary>
		public byte ConType { get; private set; }
		
		/// <summary>
		/// Number of bonded HID services at peer device
		/// </summary>
		public byte HidsNb { get; private set; }
		
		/// <summary>
		/// HID instances list
		/// </summary>
		public HogprhContentArray Hids { get; private set; }
		
		/// <summary>
		/// HidsNb is sent as given, separately from hids; the array encoding always writes all of
		/// its entries.
		/// </summary>
		public HogprhEnableReq(byte conType, byte hidsNb, HogprhContentArray hids)
		{
			ConType = conType;
			HidsNb = hidsNb;
			Hids = hids;
		}
		
		public DataBlock Encode()
		{
			DataBlock encodedData = new DataBlock();
			
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(ConType);
			while ((encodedData.Count % 1) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(HidsNb);
			// After two bytes, zero bytes are added until the offset reaches
			// HogprhContentArray.Alignment, e.g. two bytes when that is 4.
			while ((encodedData.Count % HogprhContentArray.Alignment) != 0)
				encodedData.Add((byte)0);
			encodedData.Add(Hids.Encode());
			
			return encodedData;
		}
	}
}
