/*
 * Wraps exactly ArrayLength HogprhContent records and decodes or encodes them in sequence.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	public class HogprhContentArray : IEncodable
	{
		public static readonly int ArrayLength = 2;
		
		public static int Alignment
		{
			get
			{
				return HogprhContent.Alignment;
			}
		}
		
		HogprhContent[] _array;
		public HogprhContent[] ArrayInst
		{
			get
			{
				return _array;
			}
			private set
			{
				_array = value;
			}
		}
		
		public HogprhContentArray(HogprhContent[] data)
		{
			ArrayInst = data;
		}
		
		public HogprhContentArray(byte[] data, ref int offset)
		{
			_array = new HogprhContent[ArrayLength];
			for(int arrayIndex = 0; arrayIndex < ArrayLength; arrayIndex++)
			{
				// Each element starts on a HogprhContent.Alignment boundary, which skips the
				// padding the previous element's Encode wrote.
				offset = ((offset + HogprhContent.Alignment - 1) / HogprhContent.Alignment) * HogprhContent.Alignment;
				_array[arrayIndex] = new HogprhContent(data, ref offset);
			}
		}
		
		public DataBlock Encode()
		{
			DataBlock encodedData = new DataBlock();
			// Writes only the first ArrayLength elements, so an array passed to the first
			// constructor needs at least 2; no padding is added here because each element's Encode
			// already pads itself.
			for(int arrayIndex = 0; arrayIndex < ArrayLength; arrayIndex++)
			{
				encodedData.Add(_array[arrayIndex].Encode());
			}
			return encodedData;
		}
	}
}
