/*
 * Holds a long-term key of up to 16 bytes together with LESC and authentication flags, in a
 * 17-byte wire form. That form is the key zero-padded to 16 bytes, then a flag byte with LESC in
 * bit 0, authenticated in bit 1 and the key length in bits 2–7. A 16-byte authenticated LESC key
 * therefore ends in 1 | 2 | 16<<2 = 67. The copy and array constructors each take their own copy
 * of the key bytes.
 */
using Talralor.DotNETLibrary.Utility;
using System;
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapEncInfo : IEncodable
	{
		public bool Lesc
		{
			get;
			private set;
		}
		public bool Auth
		{
			get;
			private set;
		}
		public byte[] LongTermKey
		{
			get;
			private set;
		}
		public BleGapEncInfo()
		{
			this.LongTermKey = new byte[0];
			this.Auth = false;
			this.Lesc = false;
		}
		/// <summary>
		/// A null source key leaves LongTermKey null here, and Encode then throws when it copies
		/// the key.
		/// </summary>
		public BleGapEncInfo(BleGapEncInfo source)
		{
			if (source.LongTermKey != null)
			{
				this.LongTermKey = new byte[source.LongTermKey.Length];
				Array.Copy(source.LongTermKey, this.LongTermKey, this.LongTermKey.Length);
			}
			this.Auth = source.Auth;
			this.Lesc = source.Lesc;
		}
		public BleGapEncInfo(byte[] longTermKey, bool auth, bool lesc)
		{
			if (longTermKey == null)
			{
				throw new ArgumentNullException("longTermKey");
			}
			// This limit matches the 16-byte slot that Encode writes the key into.
			if (longTermKey.Length > 16)
			{
				throw new ArgumentException("LTK must be shorter or equal to 16 bytes", "longTermKey");
			}
			this.LongTermKey = new byte[longTermKey.Length];
			Array.Copy(longTermKey, 0, this.LongTermKey, 0, longTermKey.Length);
			this.Auth = auth;
			this.Lesc = lesc;
		}
		/// <summary>
		/// The flag byte sits after the 16 key bytes, and only as many key bytes as its length
		/// field gives are copied; offset still moves past all 17.
		/// </summary>
		public BleGapEncInfo(byte[] data, ref int offset)
		{
			this.Lesc = ((data[offset + 16] & 1) != 0);
			this.Auth = ((data[offset + 16] & 2) != 0);
			int num = data[offset + 16] >> 2 & 63;
			this.LongTermKey = new byte[num];
			Array.Copy(data, offset, this.LongTermKey, 0, num);
			offset += 17;
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			byte[] array = new byte[16];
			// Bytes beyond the key's length stay zero, so a 10-byte key is followed by 6 zeros.
			Array.Copy(this.LongTermKey, 0, array, 0, this.LongTermKey.Length);
			dataBlock.Add(array);
			byte value = 0;
			if (this.Lesc)
			{
				value |= 1;
			}
			if (this.Auth)
			{
				value |= 2;
			}
			value |= (byte)((this.LongTermKey.Length & 63) << 2);
			dataBlock.Add(value);
			return dataBlock;
		}
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(", ");
			}
			// The length checks skip the separator only before the first part, giving text such as
			// "Lesc:True, Auth:False, LTK:0x…".
			stringBuilder.AppendFormat("Lesc:{0}", this.Lesc);
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(", ");
			}
			stringBuilder.AppendFormat("Auth:{0}", this.Auth);
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(", ");
			}
			stringBuilder.AppendFormat("LTK:{0}", (this.LongTermKey != null) ? ("0x" + BinaryString.ToString(this.LongTermKey)) : "-");
			return stringBuilder.ToString();
		}
	}
}
