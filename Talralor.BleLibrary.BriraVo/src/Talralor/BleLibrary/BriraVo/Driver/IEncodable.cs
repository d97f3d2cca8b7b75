namespace Talralor.BleLibrary.BriraVo.Driver
{
	/// <summary>
	/// A message or parameter structure that writes itself to the wire format.
	/// </summary>
	public interface IEncodable
	{
		DataBlock Encode();
	}
}
