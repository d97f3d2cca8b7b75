/*
 * Holds the seven characteristic property flags and converts them to and from one byte. Each flag
 * owns one bit, from 0x01 (Broadcast) up to 0x40 (AuthSignedWrite), using the same mapping in both
 * directions, so bit 0x80 is ignored on decode and never set on encode. ToString renders the set
 * flags as short codes joined by slashes.
 */
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gatt
{
	public class BleGattCharProps : IEncodable
	{

		#region | Properties |

		public bool Broadcast { get; set; }
		public bool Read { get; set; }
		public bool WriteWithoutResponse { get; set; }
		public bool Write { get; set; }
		public bool Notify { get; set; }
		public bool Indicate { get; set; }
		public bool AuthSignedWrite { get; set; }

		#endregion

		#region | Constructors |

		public BleGattCharProps()
		{
			Broadcast = false;
			Read = false;
			WriteWithoutResponse = false;
			Write = false;
			Notify = false;
			Indicate = false;
			AuthSignedWrite = false;
		}

		/// <summary>
		/// Reads the single byte at offset and advances offset by one, so the caller can go on
		/// parsing the next field; data must hold at least offset+1 bytes or the indexer throws.
		/// </summary>
		public BleGattCharProps(byte[] data, ref int offset)
		{
			Broadcast = ((data[offset] & 0x01) != 0) ? true : false;
			Read = ((data[offset] & 0x02) != 0) ? true : false;
			WriteWithoutResponse = ((data[offset] & 0x04) != 0) ? true : false;
			Write = ((data[offset] & 0x08) != 0) ? true : false;
			Notify = ((data[offset] & 0x10) != 0) ? true : false;
			Indicate = ((data[offset] & 0x20) != 0) ? true : false;
			AuthSignedWrite = ((data[offset] & 0x40) != 0) ? true : false;

			offset += 1;
		}

		#endregion

		#region | Public Methods |

		public DataBlock Encode()
		{
			byte props = 0;
			if (Broadcast)
				props |= 0x01;
			if (Read)
				props |= 0x02;
			if (WriteWithoutResponse)
				props |= 0x04;
			if (Write)
				props |= 0x08;
			if (Notify)
				props |= 0x10;
			if (Indicate)
				props |= 0x20;
			if (AuthSignedWrite)
				props |= 0x40;

			return new DataBlock {props};
		}

		/// <summary>
		/// Flags appear in bit order, and a slash is added only when something was already written:
		/// Read and Notify give "R/N", and no flags give an empty string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (Broadcast)
				sb.Append("B");
			if (Read)
			{
				if (sb.Length > 0)
					sb.Append("/");
				sb.Append("R");
			}
			if (WriteWithoutResponse)
			{
				if (sb.Length > 0)
					sb.Append("/");
				sb.Append("WWR");
			}
			if (Write)
			{
				if (sb.Length > 0)
					sb.Append("/");
				sb.Append("W");
			}
			if (Notify)
			{
				if (sb.Length > 0)
					sb.Append("/");
				sb.Append("N");
			}
			if (Indicate)
			{
				if (sb.Length > 0)
					sb.Append("/");
				sb.Append("I");
			}
			if (AuthSignedWrite)
			{
				if (sb.Length > 0)
					sb.Append("/");
				sb.Append("ASW");
			}

			return sb.ToString();
		}
		#endregion

	}
}
