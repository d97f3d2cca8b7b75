/*
 * Holds the seven Bluetooth GATT characteristic property flags as booleans and converts them to
 * and from a single byte. The byte constructor reads one byte at the caller's offset and advances
 * it by one. Encode packs the flags back into a one-byte DataBlock using the same bit positions,
 * and ToString joins short codes for the flags that are set. Bits 0 to 6 map in declaration order
 * from Broadcast to AuthSignedWrite; bit 7 is neither read nor written.
 */
using System;
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gatt
{
	public class BleGattCharProps : IEncodable
	{
		#region Members
		private bool broadcast;
		private bool read;
		private bool writeWithoutResp;
		private bool write;
		private bool notify;
		private bool indicate;
		private bool authSignedWrite;
		#endregion

		#region Properties
		public bool Broadcast
		{
			get { return this.broadcast; }
			set { this.broadcast = value; }
		}

		public bool Read
		{
			get { return this.read; }
			set { this.read = value; }
		}

		public bool WriteWithoutResponse
		{
			get { return this.writeWithoutResp; }
			set { this.writeWithoutResp = value; }
		}

		public bool Write
		{
			get { return this.write; }
			set { this.write = value; }
		}

		public bool Notify
		{
			get { return this.notify; }
			set { this.notify = value; }
		}

		public bool Indicate
		{
			get { return this.indicate; }
			set { this.indicate = value; }
		}

		public bool AuthSignedWrite
		{
			get { return this.authSignedWrite; }
			set { this.authSignedWrite = value; }
		}
		#endregion

		#region Constructors
		public BleGattCharProps()
		{
			this.Broadcast = false;
			this.Read = false;
			this.WriteWithoutResponse = false;
			this.Write = false;
			this.Notify = false;
			this.Indicate = false;
			this.AuthSignedWrite = false;
		}

		/// <summary>
		/// All seven flags are tested against the same byte at data[offset]. A byte of 0x0A, for
		/// example, sets Read (0x02) and Write (0x08) and leaves the rest false. offset is passed
		/// by ref, so the caller's position moves past this byte to the next field.
		/// </summary>
		public BleGattCharProps(byte[] data, ref int offset)
		{
			this.Broadcast = ((data[offset] & (byte)0x01) != 0) ? true : false;
			this.Read =      ((data[offset] & (byte)0x02) != 0) ? true : false;
			this.WriteWithoutResponse = ((data[offset] & (byte)0x04) != 0) ? true : false;
			this.Write =  ((data[offset] & (byte)0x08) != 0) ? true : false;
			this.Notify = ((data[offset] & (byte)0x10) != 0) ? true : false;
			this.Indicate = ((data[offset] & (byte)0x20) != 0) ? true : false;
			this.AuthSignedWrite = ((data[offset] & (byte)0x40) != 0) ? true : false;
			offset +=1;
		}
		#endregion

		public DataBlock Encode()
		{
			byte charProps = 0;

			// Each shift matches the mask the byte constructor tests, so 1 << 3 gives 0x08 for
			// Write.
			if(this.Broadcast)
				charProps |= (byte) ( 1 << 0);

			if(this.Read)
				charProps |= (byte) ( 1 << 1);

			if(this.WriteWithoutResponse)
				charProps |= (byte) ( 1 << 2);

			if(this.Write)
				charProps |= (byte) ( 1 << 3);

			if(this.Notify)
				charProps |= (byte) ( 1 << 4);

			if(this.Indicate)
				charProps |= (byte) ( 1 << 5);

			if(this.AuthSignedWrite)
				charProps |= (byte) ( 1 << 6);

			DataBlock db = new DataBlock();
			db.Add(charProps);
			return db;
		}

		/// <summary>
		/// Produces labels such as "R/W/N". A slash is added only when the builder already holds
		/// text, so the result never starts with one; with no flags set the result is an empty
		/// string.
		/// </summary>
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();

			if(this.Broadcast)
				sb.Append("B");

			if(this.Read)
			{
				if(sb.Length > 0)
					sb.Append("/");
				sb.Append("R");
			}

			if(this.WriteWithoutResponse)
			{
				if(sb.Length > 0)
					sb.Append("/");
				sb.Append("WWR");
			}

			if(this.Write)
			{
				if(sb.Length > 0)
					sb.Append("/");
				sb.Append("W");
			}

			if(this.Notify)
			{
				if(sb.Length > 0)
					sb.Append("/");
				sb.Append("N");
			}

			if(this.Indicate)
			{
				if(sb.Length > 0)
					sb.Append("/");
				sb.Append("I");
			}

			if(this.AuthSignedWrite)
			{
				if(sb.Length > 0)
					sb.Append("/");
				sb.Append("ASW");
			}

			return sb.ToString();
		}
	}
}
