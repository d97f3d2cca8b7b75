/*
 * Creates one shared key implementation when the class is first used and returns it on every
 * request.
 */
namespace Talralor.Bluetooth.Hci {
	internal static class KeyFacade {
		internal static IKeyImplementation GetInstance() {
			return instance;
		}

		private static readonly IKeyImplementation instance = new KeyImplementation();
	}
}
