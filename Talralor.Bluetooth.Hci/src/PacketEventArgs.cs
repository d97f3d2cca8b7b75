using Talralor.Bluetooth.Hci.Protocol;

using System;

namespace Talralor.Bluetooth.Hci {
	/// <summary>
	/// PacketReceived event arguments
	/// </summary>
	public class PacketReceivedEventArgs : EventArgs {
		/// <summary>
		/// Set once in the constructor and never replaced, so a handler always sees the packet the
		/// event was raised with.
		/// </summary>
		private readonly HciPacket myPacket;

		/// <summary>
		/// HCI packet that has been received
		/// </summary>
		public HciPacket Packet {
			get { return myPacket; }
		}

		/// <summary>
		/// Creates instance of PacketReceivedEventArgs
		/// </summary>
		/// <param name="packet">HCI packet that has been received</param>
		public PacketReceivedEventArgs(HciPacket packet) {
			// No null check is made; a null packet is stored and handed to handlers as is.
			this.myPacket = packet;
		}
	}

	/// <summary>
	/// PacketTransmitted event arguments
	/// </summary>
	public class PacketTransmittedEventArgs : EventArgs {
		/// <summary>
		/// Set once in the constructor, so the packet cannot change while handlers run.
		/// </summary>
		private readonly HciPacket myPacket;

		/// <summary>
		/// HCI packet that has been transmitted
		/// </summary>
		public HciPacket Packet {
			get { return myPacket; }
		}

		/// <summary>
		/// Creates instance of PacketTransmittedEventArgs
		/// </summary>
		/// <param name="packet">HCI packet that has been transmitted</param>
		public PacketTransmittedEventArgs(HciPacket packet) {
			// A null packet is stored unchanged; handlers must allow for it if a caller can pass
			// one.
			this.myPacket = packet;
		}
	}
}
