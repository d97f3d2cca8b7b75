/*
 * Exposes the HCI and Link Manager versions and revisions, plus a manufacturer code.
 */
namespace Talralor.Bluetooth.Hci.Common {

	public interface ILocalVersionInformation {
		Core.Hci.HciVersion HciVersion { get; }
		ushort HciRevision { get; }

		Core.Hci.LinkManagerVersion LmpVersion { get; }
		ushort LmpSubversion { get; }

		ushort ManufacturerCode { get; }
	}
}
