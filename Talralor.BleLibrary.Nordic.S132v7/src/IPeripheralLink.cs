/*
 * Declares a peripheral link that sends bytes or text, reports whether it is open, closes, and
 * checks for a service UUID.
 */
namespace Talralor.BleLibrary.Nordic.S132v7
{
	internal interface IPeripheralLink
	{
		void WriteBytes(byte[] data);

		void WriteText(string text);

		bool IsOpen();

		void Close();

		bool HasService(Uuid uuid);
	}
}
