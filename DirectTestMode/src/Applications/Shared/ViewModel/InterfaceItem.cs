/*
 * Wraps an IInterface so that lists can show it by the text SharedUtility builds for it.
 */
using Talralor.DotNETLibrary.Communication.Serial.Driver;

namespace Applications.Shared.ViewModel
{
	public class InterfaceItem
	{
		private readonly IInterface @interface;

		public IInterface Interface
		{
			get
			{
				return @interface;
			}
		}

		public InterfaceItem(IInterface @interface)
		{
			this.@interface = @interface;
		}

		/// <summary>
		/// List controls show this text when they have no template.
		/// </summary>
		public override string ToString()
		{
			return SharedUtility.GetText(Interface);
		}
	}
}
