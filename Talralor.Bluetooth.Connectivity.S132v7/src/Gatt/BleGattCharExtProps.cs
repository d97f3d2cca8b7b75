/*
 * Packs the two extended characteristic property flags into one byte: ReliableWrite sets bit 0x01
 * and WriteAux sets 0x02, so both true encode as 0x03 and the defaults encode as 0x00.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7.Gatt
{
	public class BleGattCharExtProps : IEncodable
	{

		#region | Properties |

		public bool ReliableWrite { get; set; }
		public bool WriteAux { get; set; }

		#endregion

		#region | Constructors |

		public BleGattCharExtProps()
		{
			ReliableWrite = false;
			WriteAux = false;
		}

		#endregion

		#region | Public Methods |

		public DataBlock Encode()
		{
			byte props = 0;
			if (ReliableWrite)
				props |= 0x01;
			if (WriteAux)
				props |= 0x02;

			return new DataBlock {props};
		}

		#endregion

	}
}
