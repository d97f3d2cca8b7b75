/*
 * Lets a type turn itself into a DataBlock through one Encode call.
 */
using Talralor.Bluetooth.Hci.Common;

namespace Talralor.Bluetooth.Hci {
	public interface IEncodable {
		DataBlock Encode();
	}
}
