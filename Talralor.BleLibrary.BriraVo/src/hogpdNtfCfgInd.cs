/*
 * Decodes a notification configuration change: a one-byte connection index, then the offset is
 * rounded up to Word2Array's alignment before the array decodes itself and advances the shared
 * offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpdNtfCfgInd</summary>
	public class HogpdNtfCfgInd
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

		/// <summary>Change in notification configuration</summary>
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


		/// <summary>Decoding constructor</summary>
		public HogpdNtfCfgInd(byte[] data, ref int offset)
		{
			Conidx = Utility.ReadUInt8(data, offset++);
			// For example, starting at offset 0, the index read leaves offset at 1; with an
			// alignment of 2 that becomes (1 + 1) / 2 * 2 = 2.
			offset = (offset + Word2Array.Alignment - 1) / Word2Array.Alignment * Word2Array.Alignment;
			NtfCfg = new Word2Array(data, ref offset);
		}

		private byte _conidx;
		private Word2Array _ntfCfg;
	}
}
