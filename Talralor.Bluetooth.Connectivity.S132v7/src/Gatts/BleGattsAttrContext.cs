/*
 * Parses an attribute context from a byte buffer in a fixed order: three UUIDs, then the service
 * handle and value handle as little-endian 16-bit values, then a one-byte type.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
	public class BleGattsAttrContext
	{
		#region | Properties |

		public BleUuid ServiceUuid { get; set; }
		public BleUuid CharacteristicUuid { get; set; }
		public BleUuid DescriptionUuid { get; set; }
		public ushort ServiceHandle { get; set; }
		public ushort ValueHandle { get; set; }
		public BleGattsAttrType Type { get; set; }

		#endregion

		#region | Constructors |

		/// <summary>
		/// offset is passed by reference through each read, so each UUID is read where the previous
		/// one ended, and on return offset points just past the type byte.
		/// </summary>
		public BleGattsAttrContext(byte[] buffer, ref int offset)
		{
			ServiceUuid = new BleUuid(buffer, ref offset);
			CharacteristicUuid = new BleUuid(buffer, ref offset);
			DescriptionUuid = new BleUuid(buffer, ref offset);

			// ReadUInt16LittleEndian takes offset by value and can't move it, hence the explicit
			// += 2; bytes 0x34 0x12 give 0x1234.
			ServiceHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
			offset += 2;
			ValueHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
			offset += 2;

			Type = (BleGattsAttrType)buffer[offset++];
		}

		#endregion
	}
}
