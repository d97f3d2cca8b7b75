namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
	/// <summary>
	/// Advertising channel mask
	///
	/// Bits      Details
	/// 0         Channel 37 Off
	/// 1         Channel 38 Off
	/// 2         Channel 39 Off
	/// 3:7       RFU
	/// </summary>
	public class BleGapAdvChMask : IEncodable
	{
		/// <summary>
		/// If set, will disable advertising operation on channel index 37. 
		/// Cannot be used if the resulting channel mask passed to begin advertising/scanning is zero.
		/// </summary>
		public bool Channel37Off
		{
			get;
			set;
		}
		/// <summary>
		/// If set, will disable advertising operation on channel index 38. 
		/// Cannot be used if the resulting channel mask passed to begin advertising/scanning is zero.
		/// </summary>
		public bool Channel38Off
		{
			get;
			set;
		}
		/// <summary>
		/// If set, will disable advertising operation on channel index 39. 
		/// Cannot be used if the resulting channel mask passed to begin advertising/scanning is zero.
		/// </summary>
		public bool Channel39Off
		{
			get;
			set;
		}

		/// <summary>
		/// Defaults leave all three channels on, encoding 0x00.
		/// </summary>
		public BleGapAdvChMask()
		{
			this.Channel37Off = false;
			this.Channel38Off = false;
			this.Channel39Off = false;
		}

		/// <summary>
		/// All three bits set gives 0x07, which disables every channel; the encoder does not reject
		/// it.
		/// </summary>
		public DataBlock Encode()
		{
			byte channelMask = 0x00;
			if (Channel37Off)
			{
				channelMask |= 0x01;
			}
			if (Channel38Off)
			{
				channelMask |= 0x02;
			}
			if (Channel39Off)
			{
				channelMask |= 0x04;
			}
			return new DataBlock
			{
				channelMask
			};
		}
	}
}
