using System;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
	/// <summary>
	/// Advertising parameters.
	/// </summary>
	public class BleGapAdvParams : IEncodable
	{
		/// <summary>
		/// Advertising type.
		/// </summary>
		public BleGapAdvType Type
		{
			get;
			set;
		}
		/// <summary>
		/// When advertising in directed mode peer_addr is a peer device to which we have previously 
		/// bonded to and has distributed its keys. When the peer address type is 
		/// set to BLE_GAP_ADDR_TYPE_RANDOM_PRIVATE_RESOLVABLE and is bonded to and has distributed its Identity Resolution Key (IRK), 
		/// the received address from the peer will be resolved using the IRK. If the resolution fails the connection will be rejected.
		/// 
		/// The peer device may also use a private resolvable address with the distributed IRK. When the peer intiates a new connection,
		/// the local device will resolve the peers private resolvable address with the IRK and if resolvable, the peer will be recognized 
		/// and the connection accepted. If the authentication procedure fails, the connection will be terminated.
		/// </summary>
		public BleGapAddress PeerAddress
		{
			get;
			set;
		}
		/// <summary>
		/// Advertising filter policy.
		/// </summary>
		public BleGapAdvFp Fp
		{
			get;
			set;
		}
		/// <summary>
		/// Advertising interval (in units of 0.625 ms).
		/// </summary>
		public ushort Interval
		{
			get;
			set;
		}
		/// <summary>
		/// Advertising timeout (in unit of seconds).
		/// </summary>
		public ushort Timeout
		{
			get;
			set;
		}
		/// <summary>
		/// Advertising channel map.
		/// </summary>
		public BleGapAdvChMask ChannelMask
		{
			get;
			set;
		}

		public BleGapAdvParams()
		{
			this.Type = BleGapAdvType.BLE_GAP_ADV_TYPE_ADV_IND;
			this.PeerAddress = null;
			this.Fp = BleGapAdvFp.BLE_GAP_ADV_FP_ANY;
			// 0xA0 is 160 units of 0.625 ms, giving a 100 ms interval.
			this.Interval = 0xA0;
			// A timeout of zero is the default here.
			this.Timeout = 0x00;
			this.ChannelMask = new BleGapAdvChMask();
		}

		public DataBlock Encode()
		{
			DataBlock data = new DataBlock
			{
				(byte)Type
			};
			// The peer address is added conditionally, so without one the encoded block is shorter
			// and Fp follows the type directly.
			data.AddConditional(PeerAddress);
			data.Add((byte)Fp);
			data.Add(Interval);
			data.Add(Timeout);
			// The mask encodes to one byte, making it the last field.
			data.Add(ChannelMask);
			return data;
		}
	}
}
