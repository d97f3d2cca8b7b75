/*
 * Builds the encoded form of a device name: its write permission, a zero byte, a one-byte length,
 * then the name's ASCII bytes.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapDeviceName : IEncodable
	{
		public BleGapConnSecMode WritePerm
		{
			get;
			set;
		}
		public string Name
		{
			get;
			set;
		}
		public BleGapDeviceName(string name, BleGapConnSecMode writePerm)
		{
			this.Name = name;
			this.WritePerm = writePerm;
		}
		/// <summary>
		/// Encoding.ASCII gives one byte per character, so Length matches the byte count; a length
		/// above 255 loses its high bits in the cast.
		/// </summary>
		public DataBlock Encode()
		{
			return new DataBlock
			{
				this.WritePerm,
				(byte)0,
				(byte)this.Name.Length,
				System.Text.Encoding.ASCII.GetBytes(this.Name)
			};
		}
	}
}
