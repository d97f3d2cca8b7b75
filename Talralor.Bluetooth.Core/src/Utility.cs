/*
 * Converts durations between milliseconds and counts of a Timeunit, turns address types, version
 * numbers and PHYs into display text, and checks with CryptographicToolbox.Function_e whether a
 * resolvable private address came from a given IRK. All members are static and hold no state.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

using Talralor.Bluetooth.Core.Hci;
using Talralor.Bluetooth.Core.Smp;
using Talralor.Bluetooth.Core.Gap;

namespace Talralor.Bluetooth.Core
{
	public static class Utility
	{
		public static int MsToTimeunit(decimal milliseconds, Timeunit timeunit)
		{
			// ms * 1000 is divided by the unit's integer value and rounded up, so a duration is
			// never shortened. With a unit value of 1250, 10 ms gives 8 and 10.1 ms gives
			// ceil(8.08) = 9.
			return (int)Math.Ceiling((milliseconds * 1000) / (int)timeunit);
		}

		public static decimal TimeunitToMs(int count, Timeunit timeunit)
		{
			// This is the inverse in decimal arithmetic, with no rounding: 8 units of value 1250
			// give 10 ms, not the 10.1 ms that produced the count.
			return ((int)timeunit * (decimal)count) / 1000;
		}

		public static string GetText(BluetoothAddressType value)
		{
			switch (value)
			{
				case BluetoothAddressType.Public:
					return "Public";
				case BluetoothAddressType.RandomStatic:
					return "Random Static";
				case BluetoothAddressType.RandomPrivateResolvable:
					return "Random Private Resolvable";
				case BluetoothAddressType.RandomPrivateNonResolvable:
					return "Random Private Non Resolvable";
				case BluetoothAddressType.Anonymous:
					return "Anonymous";
				default:
					// Any value without a case falls back to the enum's own name, or to its number
					// if it has no name.
					return value.ToString();
			}
		}

		public static string GetText(this LinkManagerVersion value)
		{
			switch (value)
			{
				case LinkManagerVersion.V1_0b:
					return "Bluetooth® Core Specification 1.0b";
				case LinkManagerVersion.V1_1:
					return "Bluetooth Core Specification 1.1";
				case LinkManagerVersion.V1_2:
					return "Bluetooth Core Specification 1.2";
				case LinkManagerVersion.V2_0:
					return "Bluetooth Core Specification 2.0 + EDR";
				case LinkManagerVersion.V2_1:
					return "Bluetooth Core Specification 2.1 + EDR";
				case LinkManagerVersion.V3_0:
					return "Bluetooth Core Specification 3.0 + HS";
				case LinkManagerVersion.V4_0:
					return "Bluetooth Core Specification 4.0";
				case LinkManagerVersion.V4_1:
					return "Bluetooth Core Specification 4.1";
				case LinkManagerVersion.V4_2:
					return "Bluetooth Core Specification 4.2";
				case LinkManagerVersion.V5_0:
					return "Bluetooth Core Specification 5.0";
				case LinkManagerVersion.V5_1:
					return "Bluetooth Core Specification 5.1";
				case LinkManagerVersion.V5_2:
					return "Bluetooth Core Specification 5.2";
				case LinkManagerVersion.V5_3:
					return "Bluetooth Core Specification 5.3";
				default:
					// Any value without a case is shown as its raw byte in two-digit hex.
					return string.Format("Unknown (0x{0:X2})", (byte)value);
			}
		}


		public static string GetText(this HciVersion value)
		{
			switch (value)
			{
				case HciVersion.V1_0b:
					return "Bluetooth® Core Specification 1.0b";
				case HciVersion.V1_1:
					return "Bluetooth Core Specification 1.1";
				case HciVersion.V1_2:
					return "Bluetooth Core Specification 1.2";
				case HciVersion.V2_0:
					return "Bluetooth Core Specification 2.0 + EDR";
				case HciVersion.V2_1:
					return "Bluetooth Core Specification 2.1 + EDR";
				case HciVersion.V3_0:
					return "Bluetooth Core Specification 3.0 + HS";
				case HciVersion.V4_0:
					return "Bluetooth Core Specification 4.0";
				case HciVersion.V4_1:
					return "Bluetooth Core Specification 4.1";
				case HciVersion.V4_2:
					return "Bluetooth Core Specification 4.2";
				case HciVersion.V5_0:
					return "Bluetooth Core Specification 5.0";
				case HciVersion.V5_1:
					return "Bluetooth Core Specification 5.1";
				case HciVersion.V5_2:
					return "Bluetooth Core Specification 5.2";
				case HciVersion.V5_3:
					return "Bluetooth Core Specification 5.3";
				default:
					return string.Format("Unknown (0x{0:X2})", (byte)value);
			}
		}


		public static string GetText(Phy phy)
		{
			switch(phy)
			{
				case Phy.OneMbps: return "1Mbps";
				case Phy.TwoMbps: return "2Mbps";
				case Phy.Coded: return "Coded";
				default:
					return phy.ToString();
			}
		}

		public static bool AddressResolve(BluetoothAddress address, Irk irk)
		{
			// This is based on section 10.8.2.3 of Bluetooth Core Specification version 4.2

			// The address is considered a match if encrypting the prand with the IRK 
			// results in the hash value when truncated to the first 24 bits.

			if (address.Type != BluetoothAddressType.RandomPrivateResolvable)
				return false;

			var hashValue = new byte[3];
			var testValue = new byte[3];

			// In MSB-first order, the three low bytes (3-5) are the hash and the three high bytes
			// (0-2) are prand.
			Array.Copy(address.GetAddress(Endianness.BigEndian), 3, hashValue, 0, 3);

			var prand = new byte[16];
			// prand goes into the least significant bytes 13-15 of an otherwise zero 16-byte
			// block.
			Array.Copy(address.GetAddress(Endianness.BigEndian), 0, prand, 13, 3);

			var k = new byte[16];
			// The IRK is copied into a zeroed 16-byte key so that Function_e's length check
			// passes.
			Array.Copy(irk.Data, k, irk.Data.Length);

			// Bytes 13-15 of the cipher output are its low 24 bits, and they must equal the hash
			// for the address to resolve.
			Array.Copy(CryptographicToolbox.Function_e(k, prand), 13, testValue, 0, testValue.Length);

			return hashValue.SequenceEqual(testValue);
		}
	}
}
