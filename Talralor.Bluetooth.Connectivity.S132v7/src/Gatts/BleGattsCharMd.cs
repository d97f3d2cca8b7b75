using Talralor.Bluetooth.Connectivity.S132v7.Gatt;
using System;
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
	/// <summary>
	/// Characteristic metadata sent when a characteristic is added; Encode's field order is the
	/// wire layout.
	/// </summary>
	public class BleGattsCharMd : IEncodable
	{
		#region Members
		private BleGattCharProps charProps;
		private BleGattCharExtProps charExtProps;
		private ushort userDescMaxSize;
		private String userDesc;
		private BleGattsCharPf charPf;
		private BleGattsAttrMd userDescMd;
		private BleGattsAttrMd cccdMd;
		private BleGattsAttrMd sccdMd;
		#endregion

		#region Properties
		public BleGattCharProps CharProps
		{
			get { return this.charProps; }
			set { this.charProps = value; }
		}

		public BleGattCharExtProps CharExtProps
		{
			get { return this.charExtProps; }
			set { this.charExtProps = value; }
		}

		public ushort UserDescriptorMaxSize
		{
			get { return this.userDescMaxSize; }
			set { this.userDescMaxSize = value; }
		}

		public String UserDescriptor
		{
			get { return this.userDesc; }
			set { this.userDesc = value; }
		}

		public BleGattsCharPf CharPf
		{
			get { return this.charPf; }
			set { this.charPf = value; }
		}

		public BleGattsAttrMd UserDesriptorMd
		{
			get { return this.userDescMd; }
			set { this.userDescMd = value; }
		}

		public BleGattsAttrMd CccdMd
		{
			get { return this.cccdMd; }
			set { this.cccdMd = value; }
		}

		public BleGattsAttrMd SccdMd
		{
			get { return this.sccdMd; }
			set { this.sccdMd = value; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Starts with all properties off and no user descriptor; the optional descriptors stay
		/// null and are left out of the encoding.
		/// </summary>
		public BleGattsCharMd()
		{
			CharProps = new BleGattCharProps();
			CharExtProps = new BleGattCharExtProps();
			UserDescriptorMaxSize = 0;
			UserDescriptor = String.Empty;
		}

		/// <summary>
		/// The arguments are stored as given; passing null for either leaves Encode adding null.
		/// </summary>
		public BleGattsCharMd(BleGattCharProps charProps, BleGattCharExtProps charExtProps)
		{
			CharProps = charProps;
			CharExtProps = charExtProps;
			UserDescriptorMaxSize = 0;
			UserDescriptor = String.Empty;
		}
		#endregion

		#region Public methods
		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();
			db.Add(CharProps);
			db.Add(CharExtProps);
			db.Add(UserDescriptorMaxSize);

			// The descriptor is sent as UTF-8 bytes, so its length counts bytes, not characters;
			// "µ" takes 2.
			if (!String.IsNullOrEmpty(UserDescriptor))
			{
				byte[] userDescBuffer = Encoding.UTF8.GetBytes(UserDescriptor);
				db.Add((ushort)userDescBuffer.Length);
				// Presence marker: 1 when the descriptor bytes follow; null and empty strings both
				// encode as length 0 with marker 0.
				db.Add((byte)0x01);
				db.Add(userDescBuffer);
			}
			else
			{
				db.Add((ushort)0);
				db.Add((byte)0x00);
			}
			// Each optional block is emitted only when set, so null entries shorten the message.
			db.AddConditional(CharPf);
			db.AddConditional(UserDesriptorMd);
			db.AddConditional(CccdMd);
			db.AddConditional(SccdMd);
			
			return db;
		}
		#endregion
	}
}
