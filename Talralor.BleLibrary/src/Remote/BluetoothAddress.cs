using System;
using System.Linq;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Definition of a Bluetooth address, containing of the actual address and the address type (random or public).
	/// </summary>
	public class BluetoothAddress
	{
		#region Static variables

		/// <summary>
		/// Synchronizes logger creation.
		/// </summary>
		private static readonly object m_syncLog = new object();

		//Definition for a logger
		private static ILog m_log = null;

		/// <summary>
		/// Gets the logger of bluetooth addresses.
		/// </summary>
		public static ILog Log
		{
			get
			{
				lock (m_syncLog)
				{
					// Created on first use under the lock, so concurrent first calls get one
					// logger.
					return m_log ?? (m_log = LogManager.GetLogger("Talralor.BleLibrary.Remote.BluetoothAddress"));
				}
			}
		}
		#endregion

		#region Global variables

		private readonly byte[] _address;
		private readonly BluetoothAddressType _type;

		#endregion

		#region Properties

		/// <summary>
		/// Get the Bluetooth address.
		/// </summary>
		public byte[] Address
		{
			// The caller's array is stored and returned without copying. Changing its bytes later
			// changes Equals and GetHashCode, which breaks use as a dictionary key.
			get { return _address; }
		}

		/// <summary>
		/// Get the Bluetooth address type.
		/// </summary>
		public BluetoothAddressType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Test if the Bluetooth address is random.
		/// </summary>
		public bool IsRandom
		{
			// Everything that is not Public counts as random, including Unknown.
			get { return (Type != BluetoothAddressType.Public); }
		}

		/// <summary>
		/// Test if the Bluetooth address is public.
		/// </summary>
		public bool IsPublic
		{
			get { return (Type == BluetoothAddressType.Public); }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Create a Bluetooth address instance.
		/// </summary>
		/// <param name="address">The Bluetooth address.</param>
		/// <param name="type">The Bluetooth address type.</param>
		public BluetoothAddress(byte[] address, BluetoothAddressType type)
		{
			//Check parameters
			if (address == null)
				throw new ArgumentNullException("address");
			else if (address.Length != 6)
				throw new ArgumentException("Bluetooth address must have a length of 6", "address");

			//Set values
			_address = address;
			_type = type;

            // For the three named random types, the top two bits of byte 0 are checked against the
            // type. A mismatch is only logged and the given type is kept. Public, RandomUnknown
            // and Unknown are stored without a check.
            if (type == BluetoothAddressType.RandomNonResolvable || type == BluetoothAddressType.RandomResolvable || type == BluetoothAddressType.RandomStatic)
            {
                BluetoothAddressType checkType = GetAddressType(address, true);
                if (type != checkType)
                {
                    Log.Warn("Given bluetooth address invalid for given address type.");
                }
            }
        }

	    /// <summary>
        /// Create a Bluetooth address instance.
        /// </summary>
        /// <param name="address">The Bluetooth address.</param>
        /// <param name="isRandom">True if the Bluetooth address is random, otherwise false.</param>
        public BluetoothAddress(byte[] address, bool isRandom)
		{
			//Check parameters
			if (address == null)
				throw new ArgumentNullException("address");
			else if (address.Length != 6)
				throw new ArgumentException("Bluetooth address must have a length of 6", "address");

			//Set values
			_address = address;
			// The type is derived from the bits, not passed in, so it always matches the address.
			_type = GetAddressType(address, isRandom);
		}
		#endregion

		#region Static methods
		/// <summary>
		/// Get the Bluetooth address type from a given Bluetooth address and random flag.
		/// </summary>
		/// <param name="address">The Bluetooth address.</param>
		/// <param name="isRandom">True if the Bluetooth address is random, otherwise false.</param>
		/// <returns>The Bluetooth address type.</returns>
		public static BluetoothAddressType GetAddressType(byte[] address, bool isRandom)
		{
			//Check parameters
			if (address == null)
				throw new ArgumentNullException("address");
			else if (address.Length != 6)
				throw new ArgumentException("Bluetooth address must have a length of 6", "address");

			//Get the address type
			if (isRandom)
			{
				// The top two bits of the first byte give the subtype, 0 to 3. Example: 0xC5 >> 6
				// = 3, which is RandomStatic. The & keeps the result in 0..3, so the default
				// branch is never reached.
				switch ((address[0] >> 6) & 0x03)
				{
					case 0x00:
						return BluetoothAddressType.RandomNonResolvable;
					case 0x01:
						return BluetoothAddressType.RandomResolvable;
					case 0x02:
						return BluetoothAddressType.RandomUnknown;
					case 0x03:
						return BluetoothAddressType.RandomStatic;
					default:
						break;
				}
			}
			// When isRandom is false the bytes are ignored, so any 6 bytes give Public.
			return BluetoothAddressType.Public;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Checks Bluetooth address and type for equality.
		/// </summary>
		/// <param name="obj">The Bluetooth address to check.</param>
		/// <returns>True if the Bluetooth address and type is equal, otherwise false.</returns>
		public override bool Equals(object obj)
		{
			BluetoothAddress bluetoothAddress = obj as BluetoothAddress;
			if (bluetoothAddress == null)
				return false;

			// Two addresses with the same bytes but different types are not equal.
			return (bluetoothAddress.Type == Type && bluetoothAddress.Address.SequenceEqual(Address));
		}

		/// <summary>
		/// Calculates a hashcode based on the Bluetooth address.
		/// </summary>
		/// <returns>The calculated hash code.</returns>
		public override int GetHashCode()
		{
			int hash = 13;
			for (int i = 0; i < Address.Length; i++)
			{
				// Each step multiplies by 7 and adds a byte value of 0 to 255. Example: 13*7 +
				// 0xC5 = 288. Integer overflow just wraps, since the default context is unchecked.
				hash = (hash * 7) + Address[i];
			}
			hash = (hash * 7) + ((int)Type);
			return hash;
		}

        /// <summary>
        /// String representation of the Bluetooth address.
        /// </summary>
        /// <returns>String representation of the Bluetooth address.</returns>
        public override string ToString()
        {
            // Only the bytes appear here, so different types can print the same text. Use
            // ToExtendedString to tell them apart.
            return BinaryString.ToString(Address, 0, Address.Length, ":");
        }

		/// <summary>
		/// Extended String representation of the Bluetooth address.
		/// </summary>
		/// <returns>Extended String representation of the Bluetooth address.</returns>
		public string ToExtendedString()
		{
			return BinaryString.ToString(Address, 0, Address.Length, ":") + " (" + GetAddressTypeString(Type) + ")";
		}

		/// <summary>
		/// Get the Bluetooth address type as string.
		/// </summary>
		/// <param name="type">The Bluetooth address type.</param>
		/// <returns>The Bluetooth address type as string.</returns>
		public static string GetAddressTypeString(BluetoothAddressType type)
		{
			switch (type)
			{
				case BluetoothAddressType.Public:
					return "Public";
				case BluetoothAddressType.RandomStatic:
					return "Random Static";
				case BluetoothAddressType.RandomNonResolvable:
					return "Random Non Resolvable";
				case BluetoothAddressType.RandomResolvable:
					return "Random Resolvable";
				case BluetoothAddressType.RandomUnknown:
					return "Random Unknown";
				case BluetoothAddressType.Unknown:
					return "Unknown";
				default:
					// Throws for an enum value that is not listed, so a new address type must be
					// added here.
					throw new ArgumentOutOfRangeException("type", type, null);
			}
		}
		#endregion
	}
}
