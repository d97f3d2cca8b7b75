using System;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
	/// <summary>
	/// GAP address
	/// 
	/// In mainline versions of Bluetooth, the device address, which may be public or random, is a primary identity for a device.
	/// Therefore any Bluetooth link-layer low-energy, Generic Attribute Profile (GATT) or higher layer protocol
	/// that transfers the device address between devices is transferring the primary device identity between those devices.
	///
	/// Therefore peer devices can correlate multiple connections to the same device by matching peer connection addresses.
	///
	/// While this enables peer devices to match new connections with existing connections to the same device,
	/// there are privacy concerns about a bonded device using the same address when it creates a new connection with a bonded peer device.
	/// </summary>
	public class BleGapAddress : BluetoothAddress, IEncodable
	{
		/// <summary>
		/// Identity address indication
		/// 
		/// When true indicates that the address is not already an identity address 
		/// and that the peer device has distributed its identity address.
		/// 
		/// An identity address refers to the primary identity for that device. This address is a public address 
		/// or a static random address. Identity addresses cannot be resolved.
		/// </summary>
		public bool IdPeer
		{
			get;
			private set;
		}

		public BleGapAddress(BluetoothAddressType type, byte[] address, Endianness endianness = Endianness.LittleEndian)
			: base(type, address, endianness)
		{
			this.IdPeer = false;
		}
		public BleGapAddress(bool isPublic, byte[] address, Endianness endianness = Endianness.LittleEndian)
			: base(isPublic, address, endianness)
		{
			this.IdPeer = false;
		}
		public BleGapAddress(BluetoothAddress address)
			: base(address.IsPublic, address.GetAddress(Endianness.LittleEndian), Endianness.LittleEndian)
		{
			this.IdPeer = false;
		}

		/// <summary>
		/// The first byte packs IdPeer in bit 0 and the address type in bits 1-7; the six address
		/// bytes follow, so 7 bytes are consumed.
		/// </summary>
		internal BleGapAddress(byte[] data, ref int offset)
			: base((BluetoothAddressType)((data[offset] >> 1) & 0x7F), data, offset + 1, Endianness.LittleEndian)
		{
			this.IdPeer = (data[offset] & 0x01) != 0;
			offset += 7;
		}

		/// <summary>
		/// Only advances offset when the address is valid; on failure offset stays put and
		/// gapAddress is null. IdPeer is always false in the result.
		/// </summary>
		internal static bool HasValidBleGapAddress(byte[] data, ref int offset, out BleGapAddress gapAddress)
		{
			BluetoothAddressType type = (BluetoothAddressType)((data[offset] >> 1) & 0x7F);
			byte[] addr = GetAddress(data, offset);
			if (IsValid(type, addr, Endianness.LittleEndian))
			{
				gapAddress = new BleGapAddress(type, addr, Endianness.LittleEndian);
				offset += 7;
				return true;
			}
			gapAddress = null;
			return false;
		}

		private static byte[] GetAddress(byte[] data, int offset)
		{
			byte[] addr = new byte[6];
			System.Array.Copy(data, offset + 1, addr, 0, 6);
			return addr;
		}

		/// <summary>
		/// Compares as a plain BluetoothAddress, so IdPeer does not affect equality; GetHashCode
		/// matches the same base.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj as BluetoothAddress);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Mirrors the parsing layout: type shifted left once with IdPeer in bit 0, e.g. type 1
		/// with IdPeer gives 0x03.
		/// </summary>
		public DataBlock Encode()
		{
			return new DataBlock
			{
				(byte)(((byte)Type) << 1 | (IdPeer ? 1 : 0)),
				this.GetAddress(Endianness.LittleEndian)
			};
		}
	}
}
