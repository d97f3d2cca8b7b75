/*
 * Describes a GATT server attribute with its UUID, metadata, offset, maximum length and optional
 * initial value, and flattens it into a DataBlock through Encode.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
	public class BleGattsAttr : IEncodable
	{
		#region Members
		private BleUuid uuid;
		private BleGattsAttrMd attrMd;
		private ushort initLength;
		private ushort initOffset;
		private ushort maxLength;
		private byte[] value;
		#endregion

		#region Properties
		public BleUuid Uuid
		{
			get { return this.uuid; }
			set { this.uuid = value; }
		}

		public BleGattsAttrMd AttrMd
		{
			get { return this.attrMd; }
			set { this.attrMd = value; }
		}

		public ushort InitLength
		{
			get { return this.initLength; }
			set { this.initLength = value; }
		}

		public ushort InitOffset
		{
			get { return this.initOffset; }
			set { this.initOffset = value; }
		}

		public ushort MaxLength
		{
			get { return this.maxLength; }
			set { this.maxLength = value; }
		}

		public byte[] Value
		{
			get { return this.value; }
			set { this.value = value; }
		}
		#endregion

		#region Public methods
		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();
			// The two object fields go through AddConditional. The scalars then follow in a fixed
			// order: offset, maximum length, then the value block.
			db.AddConditional(this.Uuid);
			db.AddConditional(this.AttrMd);
			db.Add(this.InitOffset);
			db.Add(this.MaxLength);
			// Value decides the length and presence fields. A 3-byte Value writes length 3, a
			// presence byte of 0x01, then the three bytes; a null Value writes length 0 and
			// presence 0x00 with no data.
			if (Value != null)
			{
					db.Add((ushort)Value.Length);
					db.Add((byte)0x01);
					db.Add(Value);
			}
			else
			{
				db.Add((ushort)0);
				db.Add((byte)0x00);
			}
			return db;
		}
		#endregion
	}
}
