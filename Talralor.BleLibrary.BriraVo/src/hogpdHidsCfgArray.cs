using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpdHidsCfgArray</summary>
	public class HogpdHidsCfgArray : IEncodable
	{
		/// <summary>
		/// Gets alignment of array elements in this structure.
		/// </summary>
		public static int Alignment
		{
			get
			{
				return HogpdHidsCfg.Alignment;
			}
		}


		/// <summary>Length of the static array elsewhere in message structure</summary>
		public static readonly int ArrayLength = 2;

		/// <summary>Array values</summary>
		public HogpdHidsCfg[] ArrayInst
		{
			get
			{
				return _arrayInst;
			}

			private set
			{
				_arrayInst = value;
			}
		}

		/// <summary>Encoding constructor</summary>
		public HogpdHidsCfgArray(HogpdHidsCfg[] data)
		{
			ArrayInst = data;
		}

		/// <summary>Decoding constructor</summary>
		public HogpdHidsCfgArray(byte[] data, ref int offset)
		{
			// Always decodes exactly ArrayLength elements, whatever the message says about the
			// count.
			ArrayInst = new HogpdHidsCfg[ArrayLength];

			for (var index = 0; index < ArrayLength; index++)
			{
				// Rounds each element's start up to HogpdHidsCfg alignment.
				offset = (offset + HogpdHidsCfg.Alignment - 1) / HogpdHidsCfg.Alignment * HogpdHidsCfg.Alignment;
				ArrayInst[index] = new HogpdHidsCfg(data, ref offset);
			}
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			// Encodes ArrayLength elements; ArrayInst must hold at least that many non-null
			// entries. No padding is needed between them because each element already pads itself
			// to its own alignment.
			for (var index = 0; index < ArrayLength; index++)
			{
				result.Add(ArrayInst[index].Encode());
			}

			return result;
		}

		private HogpdHidsCfg[] _arrayInst;
	}
}
