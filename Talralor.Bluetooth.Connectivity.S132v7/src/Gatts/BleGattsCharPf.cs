using Talralor.Bluetooth.Connectivity.S132v7.Gatt;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
	/// <summary>
	/// Characteristic presentation format: format byte, signed exponent, unit, namespace byte and
	/// description, 7 bytes in all.
	/// </summary>
	public class BleGattsCharPf : IEncodable
	{
		#region Members
		private BleGattCpfFormat format;
		private sbyte exponent;
		private ushort unit;
		private BleGattCpfNamespace nameSpace;
		private ushort description;
		#endregion

		#region Properties
		public BleGattCpfFormat Format
		{
			get { return this.format; }
			set { this.format = value; }
		}

		public sbyte Exponent
		{
			get { return this.exponent; }
			set { this.exponent = value; }
		}

		public ushort Unit
		{
			get { return this.unit; }
			set { this.unit = value; }
		}

		public BleGattCpfNamespace Namespace
		{
			get { return this.nameSpace; }
			set { this.nameSpace = value; }
		}

		public ushort Description
		{
			get { return this.description; }
			set { this.description = value; }
		}
		#endregion

		public BleGattsCharPf()
		{
			
		}

		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();
			db.Add((byte)format);
			// The exponent is sent as its two's complement byte, so -2 becomes 0xFE.
			db.Add((byte)exponent);
			db.Add(unit);
			db.Add((byte)nameSpace);
			db.Add(description);
			return db;
		}
	}
}
