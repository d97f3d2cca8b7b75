/*
 * Holds the metadata for one GATT server attribute: read and write security modes, a
 * variable-length flag, where the value is kept, and read and write authorization flags. It
 * converts this to and from a layout of the two security modes followed by one packed flags byte.
 * The buffer constructor and Encode use the same bit layout for that byte.
 */
using Talralor.Bluetooth.Connectivity.S132v5.Gap;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
	public class BleGattsAttrMd : IEncodable
	{
		#region Members
		private BleGapConnSecMode readPermission;
		private BleGapConnSecMode writePermission;
		private bool variableLength;
		private BleGattsVloc variableLocation;
		private bool readAuth;
		private bool writeAuth;
		#endregion

		#region Properties
		public BleGapConnSecMode ReadPermission
		{
			get { return this.readPermission; }
			set { this.readPermission = value; }
		}

		public BleGapConnSecMode WritePermission
		{
			get { return this.writePermission; }
			set { this.writePermission = value; }
		}

		public bool VariableLength
		{
			get { return this.variableLength; }
			set { this.variableLength = value; }
		}

		public BleGattsVloc VariableLocation
		{
			get { return this.variableLocation; }
			set { this.variableLocation = value; }
		}

		public bool ReadAuth
		{
			get { return this.readAuth; }
			set { this.readAuth = value; }
		}

		public bool WriteAuth
		{
			get { return this.writeAuth; }
			set { this.writeAuth = value; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Defaults: the value is kept in the stack, it has a fixed length, and both permissions
		/// are mode 1, level 1. The authorization flags keep the bool default of false.
		/// </summary>
		public BleGattsAttrMd()
		{
			VariableLocation = BleGattsVloc.BLE_GATTS_VLOC_STACK;
			VariableLength = false;
			ReadPermission = new BleGapConnSecMode() { Level = 1, Mode = 1 };
			WritePermission = new BleGapConnSecMode() { Level = 1, Mode = 1};
		}

		/// <summary>
		/// Flags byte layout: bit 0 is variable length, bits 1 and 2 are the location, bit 3 is
		/// read authorization and bit 4 is write authorization. For 0x0B, VariableLength is true,
		/// the location is 1 (0x0B &gt;&gt; 1 is 5, and 5 &amp; 3 is 1), ReadAuth is true and
		/// WriteAuth is false. The two BleGapConnSecMode constructors advance offset themselves;
		/// here only the flags byte is consumed.
		/// </summary>
		public BleGattsAttrMd(byte[] buffer, ref int offset)
		{
			this.ReadPermission = new BleGapConnSecMode(buffer, ref offset);
			this.WritePermission = new BleGapConnSecMode(buffer, ref offset);
			this.VariableLength = ((buffer[offset] & (byte)0x01) != 0) ? true : false;
			this.VariableLocation = (BleGattsVloc)((buffer[offset] >> 1) & (byte)0x03);
			this.ReadAuth = ((buffer[offset] & (byte)0x08) != 0) ? true : false;
			this.WriteAuth = ((buffer[offset] & (byte)0x10) != 0) ? true : false;
			offset += 1;
		}
		#endregion

		#region Public methods
		public DataBlock Encode()
		{
			byte extProperties = 0;

			if (this.VariableLength)
			{
				extProperties |= (byte)0x01;
			}

			// Masking with 0x06 after the shift keeps only the two location bits, so a location
			// value above 3 cannot spill into the authorization bits.
			extProperties |= (byte)(((byte)VariableLocation << 1) & (byte)0x06);

			if (this.ReadAuth)
			{
				extProperties |= (byte)0x08;
			}

			if (this.WriteAuth)
			{
				extProperties |= (byte)0x10;
			}

			DataBlock db = new DataBlock();
			db.Add(ReadPermission);
			db.Add(WritePermission);
			db.Add(extProperties);
			return db;
		}
		#endregion
	}
}
