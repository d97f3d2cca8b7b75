using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Talralor.Bluetooth.Core
{
	/// <summary>
	/// Holds a six byte device address, always stored internally in HCI order (least significant
	/// byte first), so address[5] is the most significant byte that carries the type bits.
	/// </summary>
	public class BluetoothAddress
	{
		private readonly BluetoothAddressType type;
		private readonly byte[] address;

		/// <summary>
		/// Returns the type of the address
		/// </summary>
		public BluetoothAddressType Type
		{
			get { return type; }
		}

		/// <summary>
		/// Returns true if the device uses an unique address that has been registered with the IEEE
		/// </summary>
		public bool IsPublic
		{
			get { return Type == BluetoothAddressType.Public; }
		}

		/// <summary>
		/// Returns the address
		/// </summary>
		public ReadOnlyCollection<byte> Address
		{
			// Returns a read-only view over the stored array, so callers see the bytes but cannot
			// change them.
			get { return Array.AsReadOnly(address); }
		}

		/// <summary>
		/// Returns true if the contained address is valid (not all bytes are 0)
		/// </summary>
		public bool Valid
		{
			get
			{
				// The address is always six bytes, so this checks every byte; an all-zero address
				// counts as not valid.
				for (var i = 0; i < 6; i++)
				{
					if (address[i] != 0x00)
						return true;
				}

				return false;
			}
		}

		/// <summary>  
		///      Constructor.
		/// </summary>
		/// <param name="type">Address type</param>
		/// <param name="address">A six byte array with the address, by default argument HCI order (LSB first)</param>
		/// <param name="endianness">The endianness of the passed bluetooth address. BigEndian - BD order (MSB first); LittleEndian - HCI order (LSB first)</param>
		/// <exception cref="ArgumentNullException">Thrown when argument address is null</exception>
		/// <exception cref="ArgumentException">Thrown when argument address has length different than 6 or incorrect address for its type</exception>
		public BluetoothAddress(BluetoothAddressType type, byte[] address, Endianness endianness = Endianness.LittleEndian)
		{
			if (address == null)
				throw new ArgumentNullException("address");

			if (address.Length != 6)
				throw new ArgumentException("Bluetooth address must be an array of 6 bytes", "address");

			this.type = type;
			// The bytes are copied into a new array so later changes to the caller's array cannot
			// alter this address.
			this.address = new byte[6];

			Array.Copy(address, 0, this.address, 0, 6);

			// Big endian input is reversed once here so every other member can assume HCI order.
			if (endianness == Endianness.BigEndian)
				this.address = this.address.Reverse().ToArray();

			// Validation runs after reversing because it reads the type bits from address[5], the
			// most significant byte.
			ValidateTypeAndAddress(type);
		}

		/// <summary>  
		///      Constructor.
		/// </summary>
		/// <param name="type">Address type</param>
		/// <param name="buffer">A byte array with the address</param>
		/// <param name="offset">The start index for the address bytes in the provided byte array</param>
		/// <param name="endianness">The endianness of the passed bluetooth address. BigEndian - BD order (MSB first); LittleEndian - HCI order (LSB first)</param>
		/// <exception cref="ArgumentNullException">Thrown when argument buffer is null</exception>
		/// <exception cref="ArgumentException">Thrown when argument buffer is too small or incorrect address for its type</exception>
		public BluetoothAddress(BluetoothAddressType type, byte[] buffer, int offset, Endianness endianness = Endianness.LittleEndian)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");

			// The check only covers the upper bound; a negative offset is left for Array.Copy to
			// reject.
			if (buffer.Length < offset + 6)
				throw new ArgumentException("Buffer with bluetooth address is too small", "buffer");

			this.type = type;
			this.address = new byte[6];

			Array.Copy(buffer, offset, address, 0, 6);

			if (endianness == Endianness.BigEndian)
				this.address = this.address.Reverse().ToArray();

			ValidateTypeAndAddress(type);
		}

		/// <summary>  
		///      Constructor.
		/// </summary>
		/// <param name="isPublic">True if the address is aa IEEE assigned MAC address, false otherwise</param>
		/// <param name="address">A six byte array with the address, by default argument HCI order (LSB first)</param>
		/// <param name="endianness">The endianness of the passed bluetooth address. BigEndian - BD order (MSB first); LittleEndian - HCI order (LSB first)</param>
		/// <exception cref="ArgumentNullException">Thrown when argument address is null</exception>
		/// <exception cref="ArgumentException">Thrown when argument address has length different than 6 or incorrect address for the calculated address type</exception>
		public BluetoothAddress(bool isPublic, byte[] address, Endianness endianness = Endianness.LittleEndian)
		{
			if (address == null)
				throw new ArgumentNullException("address");

			if (address.Length != 6)
				throw new ArgumentException("Bluetooth address must be an array of 6 bytes", "address");

			this.address = new byte[6];

			Array.Copy(address, 0, this.address, 0, 6);

			if (endianness == Endianness.BigEndian)
				this.address = this.address.Reverse().ToArray();

			// Here the type is derived from the top two bits instead of being checked, so any
			// random address is accepted and mapped to one of the three random types.
			this.type = DeterminateAddressType(isPublic);
		}

		/// <summary>  
		///      Constructor.
		/// </summary>
		/// <param name="isPublic">True if the address is aa IEEE assigned MAC address, false otherwise</param>
		/// <param name="buffer">A byte array with the address</param>
		/// <param name="offset">The start index for the address bytes in the provided byte array</param>
		/// <param name="endianness">The endianness of the passed bluetooth address. BigEndian - BD order (MSB first); LittleEndian - HCI order (LSB first)</param>
		/// <exception cref="ArgumentNullException">Thrown when argument buffer is null</exception>
		/// <exception cref="ArgumentException">Thrown when argument buffer is too small or incorrect address for the calculated address type</exception>
		public BluetoothAddress(bool isPublic, byte[] buffer, int offset, Endianness endianness = Endianness.LittleEndian)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");

			if (buffer.Length < offset + 6)
				throw new ArgumentException("Buffer with bluetooth address is too small", "buffer");

			this.address = new byte[6];

			Array.Copy(buffer, offset, address, 0, 6);

			if (endianness == Endianness.BigEndian)
				this.address = this.address.Reverse().ToArray();

			this.type = DeterminateAddressType(isPublic);

		}

		/// <summary>
		/// Checks the top two bits of the most significant byte against the given type: 0b11
		/// static, 0b01 resolvable, 0b00 non-resolvable. Public and Anonymous accept any bytes, and
		/// an unknown enum value throws ArgumentOutOfRangeException.
		/// </summary>
		private void ValidateTypeAndAddress(BluetoothAddressType type)
		{
			switch (type)
			{
				case BluetoothAddressType.RandomStatic:
					// Example: 0xC0 passes as static, while 0x7F masks to 0x40 and is rejected.
					if ((address[5] & 0xC0) != 0xC0)
						throw new ArgumentException(string.Format("Address invalid for given address type '{0}'. Highest two bits should be 0b11.", type));
					break;

				case BluetoothAddressType.RandomPrivateResolvable:
					if ((address[5] & 0xC0) != 0x40)
						throw new ArgumentException(string.Format("Address invalid for given address type '{0}'. Highest two bits should be 0b01.", type));
					break;

				case BluetoothAddressType.RandomPrivateNonResolvable:
					if ((address[5] & 0xC0) != 0x00)
						throw new ArgumentException(string.Format("Address invalid for given address type '{0}'. Highest two bits should be 0b00.", type));
					break;

				case BluetoothAddressType.Public:
				case BluetoothAddressType.Anonymous:
					break;

				default:
					throw new ArgumentOutOfRangeException("type", type, null);
			}
		}

		/// <summary>
		/// Public wins whenever isPublic is true; otherwise the top bits select the random type.
		/// </summary>
		private BluetoothAddressType DeterminateAddressType(bool isPublic)
		{
			if (isPublic)
				return BluetoothAddressType.Public;

			if ((address[5] & 0xC0) == 0xC0)
				return BluetoothAddressType.RandomStatic;

			if ((address[5] & 0xC0) == 0x00)
				return BluetoothAddressType.RandomPrivateNonResolvable;

			if ((address[5] & 0xC0) == 0x40)
				return BluetoothAddressType.RandomPrivateResolvable;

			// The fourth pattern, 0b10, falls through to this exception.
			throw new ArgumentException("Bluetooth address is invalid");
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public BluetoothAddress(BluetoothAddress address) : this(address.Type, address.address, Endianness.LittleEndian)
		{
			if (address == null)
				throw new ArgumentNullException("address");
		}

		/// <summary>
		/// Always returns a new array, so the caller may modify it without affecting this instance.
		/// </summary>
		public byte[] GetAddress(Endianness endianness)
		{
			byte[] result = new byte[6];

			if (endianness == Endianness.LittleEndian)
				Array.Copy(address, result, result.Length);
			else
				Array.Copy(address.Reverse().ToArray(), result, result.Length);

			return result;
		}

		public override bool Equals(object obj)
		{
			BluetoothAddress other = obj as BluetoothAddress;

			if (other == null)
				return false;

			for (int i = 0; i < address.Length; i++)
				if (address[i] != other.address[i])
					return false;

			// Type equality already implies equal IsPublic; both checks are kept together here.
			if (IsPublic != other.IsPublic)
				return false;

			if (Type != other.Type)
				return false;

			return true;
		}

		/// <summary>
		/// The hash mixes all six bytes and the type, the same fields Equals compares, so equal
		/// addresses give equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;

			for (int i = 0; i < address.Length; i++)
				hash = (hash * 7) + address[i];

			hash = (hash * 7) + (int)Type;

			return hash;
		}

		public override string ToString()
		{
			// The default text is big endian (MSB first), the usual way addresses are displayed.
			return ToString(Endianness.BigEndian);
		}

		public string ToString(Endianness endianness)
		{
			// An all-zero address prints as "-" whatever its type.
			if (Valid)
			{
				if (endianness == Endianness.LittleEndian)
					return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2} ({6})", address[0], address[1], address[2], address[3], address[4], address[5], Utility.GetText(Type));
				else
					return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2} ({6})", address[5], address[4], address[3], address[2], address[1], address[0], Utility.GetText(Type));
			}
			else
				return "-";
		}

		/// <summary>
		/// Unlike the constructors, this takes the byte order into account and reads the type bits
		/// from the byte that is most significant in that order. It performs no null or length
		/// check.
		/// </summary>
		public static bool IsValid(BluetoothAddressType type, byte[] address, Endianness endianness = Endianness.LittleEndian)
		{
			// index of the most significant byte
			var referenceIndex = endianness == Endianness.BigEndian ? 0 : 5;

			switch (type)
			{
				case BluetoothAddressType.Public:
					return true;

				case BluetoothAddressType.RandomStatic:
					// 11b in the two most significant bits indicates static random address type
					return ((address[referenceIndex] & 0xC0) == 0xC0);

				case BluetoothAddressType.RandomPrivateResolvable:
					// 01b in the two most significant bits indicates resolvable private random address type
					return ((address[referenceIndex] & 0xC0) == 0x40);

				case BluetoothAddressType.RandomPrivateNonResolvable:
					// 00b in the two most significant bits indicates non-resolvable private random address type
					return ((address[referenceIndex] & 0xC0) == 0x00);

				case BluetoothAddressType.Anonymous:
					return true;
			}

			return false;
		}
	}
}
