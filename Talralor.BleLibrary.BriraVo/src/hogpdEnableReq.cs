/*
 * Encodes an enable request: a one-byte connection index, zero padding up to Word2Array's
 * alignment, then the encoded notification configuration array. No trailing padding follows the
 * array.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpdEnableReq</summary>
	public class HogpdEnableReq : IEncodable
	{

		/// <summary>Connection instance index</summary>
		public byte Conidx
		{
			get
			{
				return _conidx;
			}

			private set
			{
				_conidx = value;
			}
		}

		/// <summary>Dynamic part of HID service data</summary>
		public Word2Array NtfCfg
		{
			get
			{
				return _ntfCfg;
			}

			private set
			{
				_ntfCfg = value;
			}
		}

		/// <summary>Encoding constructor</summary>
		public HogpdEnableReq(byte conidx, Word2Array ntfCfg)
		{
			Conidx = conidx;
			NtfCfg = ntfCfg;
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			result.Add(Conidx);
			while ((result.Count % (Word2Array.Alignment)) != 0x0) result.Add((byte)0x00);
			// The loop above pads after the one-byte index until the length is a multiple of
			// Word2Array.Alignment, so for any alignment above 1 the array starts on that
			// boundary.
			result.Add(NtfCfg.Encode());

			return result;
		}

		private byte _conidx;
		private Word2Array _ntfCfg;
	}
}
