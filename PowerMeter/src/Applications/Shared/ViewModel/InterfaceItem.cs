/*
 * Wraps a serial driver interface so that list controls display it through the shared text helper
 * rather than the default type name.
 */
using Talralor.DotNETLibrary.Communication.Serial.Driver;

namespace Applications.Shared.ViewModel
{
	public class InterfaceItem
	{
		private readonly IInterface _interface;

		public IInterface Interface => _interface;

		public InterfaceItem(IInterface @interface)
		{
			_interface = @interface;
		}

		public override string ToString()
		{
			return SharedUtility.GetText(Interface);
		}
	}
}
