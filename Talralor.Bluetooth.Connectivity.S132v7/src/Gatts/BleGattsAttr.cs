/*
 * Serializes an attribute definition in this order: the UUID and metadata when present, init
 * offset, max length, then value size, a set-length flag and the value bytes.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
	public class BleGattsAttr : IEncodable
	{
		#region | Properties |

		public BleUuid Uuid { get; set; }
		public BleGattsAttrMd AttrMd { get; set; }
		public ushort InitLength { get; set; }
		public ushort InitOffset { get; set; }
		public ushort MaxLength { get; set; }
		public byte[] Value { get; set; }

		#endregion

		#region | Public Methods |

		public DataBlock Encode()
		{
			DataBlock data = new DataBlock();

			data.AddConditional(Uuid);
			data.AddConditional(AttrMd);

			data.Add(InitOffset);
			data.Add(MaxLength);

			// A 5-byte Value writes size 5, flag 1 and the 5 bytes; a null Value writes size 0 and
			// flag 0 and no bytes.
			if (Value != null)
			{
				data.Add((ushort)Value.Length);	// Size
				data.Add((byte)1);	// Set Length
				data.Add(Value);
			}
			else
			{
				data.Add((ushort)0);	// Size
				data.Add((byte)0);	// Set Length
			}

			return data;
		}
		#endregion
	}
}
