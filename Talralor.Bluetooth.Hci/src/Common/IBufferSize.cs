namespace Talralor.Bluetooth.Hci.Common {
	
	/// <summary>
	/// Sizes and counts as reported by the controller; SCO length fits in one byte.
	/// </summary>
	public interface IBufferSize {
		/// <summary>
		/// Length of HC ACL Buffer in bytes
		/// </summary>
		ushort AclDataPacketLength { get; }

		/// <summary>
		/// Length of HC SCO Buffer in bytes
		/// </summary>
		byte SynchronousDataPacketLength { get; }

		/// <summary>
		/// Total number of HC ACL Data Packets
		/// </summary>
		ushort TotalNumAclDataPackets { get; }

		/// <summary>
		/// Total number of HC SCO Data Packets
		/// </summary>
		ushort TotalNumSynchronousDataPackets { get; }
	}
}
