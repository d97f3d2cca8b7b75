/*
 * Connection configuration carrying the ATT MTU, which defaults to 23, encoded as the base class
 * tag followed by the MTU as a ushort.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7.Gatt
{
	public class BleGattConnCfg : BleConnCfg
	{
		#region | Properties |

		public ushort AttMtu { get; set; }

		#endregion

		#region | Constructors |

		public BleGattConnCfg(byte connCfgTag) : base(connCfgTag)
		{
			AttMtu = 23;
		}

		#endregion

		#region | Public Methods |

		public override DataBlock Encode()
		{
			return new DataBlock { ConnCfgTag, AttMtu };
		}

		#endregion
	}
}
