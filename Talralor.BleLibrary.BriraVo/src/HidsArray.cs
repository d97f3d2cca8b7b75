/*
 * Holds a fixed count, ArrayLength, of HogpbhContent entries. The byte-array constructor reads
 * that many, rounding the offset to the element alignment before each one.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class HidsArray: IEncodable
	{
		public static readonly int ArrayLength = 2;
		private HogpbhContent[] arrayInst;
		public static int Alignment
		{
			get
			{
				return HogpbhContent.Alignment;
			}
		}
		public HogpbhContent[] ArrayInst
		{
			get
			{
				return arrayInst;
			}
			private set
			{
				arrayInst = value;
			}
		}
		public HidsArray(HogpbhContent[] data)
		{
			ArrayInst = data;
		}
		public HidsArray(byte[] data, ref int offset)
		{
			ArrayInst = new HogpbhContent[ArrayLength];
			for (int i = 0; i < ArrayLength; i++)
			{
				offset = (offset + HogpbhContent.Alignment - 1) / HogpbhContent.Alignment * HogpbhContent.Alignment;
				ArrayInst[i] = new HogpbhContent(data, ref offset);
			}
		}
		public DataBlock Encode()
		{
			DataBlock dataBlock = new DataBlock();
			// Loops over ArrayLength rather than the array's length, so an array passed to the
			// first constructor needs at least two entries.
			for (int i = 0; i < HidsArray.ArrayLength; i++)
			{
				dataBlock.Add(this.ArrayInst[i].Encode());
			}
			return dataBlock;
		}
	}
}
