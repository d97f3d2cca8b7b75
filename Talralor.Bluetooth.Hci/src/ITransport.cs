/*
 * Defines a disposable link that sends HCI packets through Transmit and reports received packets,
 * transmitted packets and errors as events, with an identifier and log.
 */
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.DotNETLibrary.Log;
using System;

namespace Talralor.Bluetooth.Hci {
	public interface ITransport : IDisposable {

		#region Events

		event EventHandler<PacketReceivedEventArgs> PacketReceived;
		event EventHandler<PacketTransmittedEventArgs> PacketTransmitted;
		event EventHandler<EventArgs> Error;

		#endregion
		#region Members

		string Identifier { get; }

		ILog Log { get; }

		void Transmit(HciPacket frame);

		#endregion
	}
}
