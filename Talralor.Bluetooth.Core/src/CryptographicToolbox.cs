/*
 * Implements the Bluetooth Security Manager pairing functions on top of one AES-128 block
 * primitive, Function_e. The legacy functions s1, d1 and c1 call Function_e directly. The Secure
 * Connections functions f4, f5, f6 and g2 build a fixed-layout message and pass it to AesCmac,
 * which derives its subkeys with Mulx and chains blocks through AesCbcEncrypt back into
 * Function_e. Byte arrays are treated with index 0 as the most significant byte, which is why Mulx
 * shifts from the last index toward the first and why addresses are fetched with
 * GetAddress(Endianness.BigEndian). The class holds no state.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Talralor.DotNETLibrary.Utility;

using Talralor.Bluetooth.Core.Smp;

namespace Talralor.Bluetooth.Core
{
	// Specification reference: Security Manager Specification, Volume 3, Part H, Chapter 2.2
	public static class CryptographicToolbox
	{
		/// <summary>
		/// Encrypts the given plaintext using the given key
		/// </summary>
		/// <param name="key">A 16 byte key</param>
		/// <param name="plainText">A 16 byte value to encrypt</param>
		/// <returns>A 16 byte encrypted value</returns>
		public static byte[] Function_e(byte[] key, byte[] plainText)
		{
			if (key == null)
				throw new ArgumentNullException("key");

			if (key.Length != 16)
				throw new ArgumentException("Key must have a length of 16", "key");

			if (plainText == null)
				throw new ArgumentNullException("plainText");

			if (plainText.Length != 16)
				throw new ArgumentException("Plaintext must have a length of 16", "plainText");

			// ECB on a single 16-byte block is a plain AES block encryption. ECB uses no IV, so
			// the zero IV has no effect, and a 16-byte input gets no zero padding, so the output
			// is exactly 16 bytes.
			var cryptoAes = Aes.Create();
			cryptoAes.KeySize = 128;
			cryptoAes.Key = key;
			cryptoAes.BlockSize = 128;
			cryptoAes.Mode = CipherMode.ECB;
			cryptoAes.Padding = PaddingMode.Zeros;
			cryptoAes.IV = new byte[16];

			var encryptor = cryptoAes.CreateEncryptor(cryptoAes.Key, cryptoAes.IV);

			return encryptor.TransformFinalBlock(plainText, 0, plainText.Length);
		}

		/// <summary>
		/// Legacy pairing from Bluetooth Core Specification 4.0, Volume 3, Part H, Chapter 2.3.5.1 and Volume 1, Part A, Chapter 6.1 and Chapter 6.2
		/// </summary>
		public static byte[] Function_s1(byte[] tk, byte[] r1, byte[] r2)
		{
			if (tk == null)
				throw new ArgumentNullException("tk");

			if (tk.Length != 16)
				throw new ArgumentException("TK must have a length of 16", "tk");

			if (r1 == null)
				throw new ArgumentNullException("r1");

			if (r1.Length != 16)
				throw new ArgumentException("r1 must have a length of 16", "r1");

			if (r2 == null)
				throw new ArgumentNullException("r2");

			if (r2.Length != 16)
				throw new ArgumentException("r2 must have a length of 16", "r2");

			// r is the last eight bytes of r1 followed by the last eight bytes of r2, which are
			// the less significant halves under this class's byte order; r is then encrypted with
			// tk.
			byte[] r = new byte[16];

			Array.Copy(r1, 8, r, 0, 8);
			Array.Copy(r2, 8, r, 8, 8);

			return Function_e(tk, r);
		}

		/// <summary>
		/// Legacy pairing from Bluetooth Core Specification 4.0, Volume 3, Part H, Chapter 2.2.4
		/// </summary>
		public static byte[] Function_d1(byte[] k, byte[] d, byte[] r)
		{
			if (k == null)
				throw new ArgumentNullException("k");

			if (k.Length != 16)
				throw new ArgumentException("K must have a length of 16", "k");

			if (d == null)
				throw new ArgumentNullException("d");

			if (d.Length != 2)
				throw new ArgumentException("d must have a length of 2", "d");

			if (r == null)
				throw new ArgumentNullException("r");

			if (r.Length != 2)
				throw new ArgumentException("r must have a length of 2", "r");

			// The block is zero except for r in bytes 12-13 and d in bytes 14-15, so d takes the
			// least significant positions.
			var input = new byte[16];

			Array.Copy(d, 0, input, 14, 2);
			Array.Copy(r, 0, input, 12, 2);

			return Function_e(k, input);
		}

		/// <summary>
		/// Bitwise exclusive OR of two byte arrays with equal lengths
		/// </summary>
		public static byte[] Function_xor(byte[] input1, byte[] input2)
		{
			if (input1 == null)
				throw new ArgumentNullException("input1");

			if (input2 == null)
				throw new ArgumentNullException("input2");

			if (input1.Length != input2.Length)
				throw new ArgumentException("The two inputs must have the same length");

			byte[] result = new byte[input1.Length];

			for (int i = 0; i < result.Length; i++)
				result[i] = (byte)(input1[i] ^ input2[i]);

			return result;
		}

		/// <summary>
		/// Legacy pairing from Bluetooth Core Specification 4.0, Volume 3, Part H, Chapter 2.3.5.6
		/// </summary>
		public static byte[] Function_c1(byte[] initiatorParams, BluetoothAddress initiatorAddress, byte[] responderParams, BluetoothAddress responderAddress, byte[] ra, byte[] k)
		{
			// p1, from byte 0, is responderParams (6 bytes), the constant 0x02, initiatorParams (6
			// bytes) and the constant 0x01. It ends with one byte per side that is 0x00 for a
			// public address and 0x01 otherwise: the responder at 14 and the initiator at 15. Each
			// params array must hold at least 6 bytes.
			byte[] p1 = new byte[16];

			p1[15] = (byte)(initiatorAddress.IsPublic ? 0x00 : 0x01);
			p1[14] = (byte)(responderAddress.IsPublic ? 0x00 : 0x01);
			p1[13] = 0x01;
			Array.Copy(initiatorParams, 0, p1, 7, 6);
			p1[6] = 0x02;
			Array.Copy(responderParams, 0, p1, 0, 6);

			// p2 is four zero bytes, then the initiator address in bytes 4-9 and the responder
			// address in bytes 10-15, both most significant byte first.
			byte[] p2 = new byte[16];

			Array.Copy(responderAddress.GetAddress(Endianness.BigEndian), 0, p2, 10, 6);
			Array.Copy(initiatorAddress.GetAddress(Endianness.BigEndian), 0, p2, 4, 6);

			// The expression is evaluated inside out: ra XOR p1 is encrypted with k, and that
			// result XOR p2 is encrypted with k again.
			return Function_e(k, Function_xor(Function_e(k, Function_xor(ra, p1)), p2));
		}

		/// <summary>
		/// Secure Connections from Bluetooth Core Specification 4.2, Volume 3, Part H, Chapter 2.2.6
		/// </summary>
		public static byte[] Function_f4(byte[] u, byte[] v, byte[] x, byte z)
		{
			if (u == null)
				throw new ArgumentNullException("u");

			if (u.Length != 32)
				throw new ArgumentException("U must have a length of 32", "u");

			if (v == null)
				throw new ArgumentNullException("v");

			if (v.Length != 32)
				throw new ArgumentException("V must have a length of 32", "v");

			if (x == null)
				throw new ArgumentNullException("x");

			if (x.Length != 16)
				throw new ArgumentException("X must have a length of 16", "x");

			// m is u, then v, then the single byte z at index 64, 65 bytes in all, and x is the
			// CMAC key.
			byte[] m = new byte[65];

			Array.Copy(u, 0, m, 0, 32);
			Array.Copy(v, 0, m, 32, 32);
			m[64] = z;

			return AesCmac(x, m);
		}

		/// <summary>
		/// Secure Connections from Bluetooth Core Specification 4.2, Volume 3, Part H, Chapter 2.2.7
		/// </summary>
		public static void Function_f5(byte[] dhKey, byte[] n1, byte[] n2, byte[] a1, byte[] a2, out byte[] macKey, out byte[] ltk)
		{
			if (dhKey == null)
				throw new ArgumentNullException("dhKey");

			if (dhKey.Length != 32)
				throw new ArgumentException("DHKey must have a length of 32", "dhKey");

			if (n1 == null)
				throw new ArgumentNullException("n1");

			if (n1.Length != 16)
				throw new ArgumentException("N1 must have a length of 16", "n1");

			if (n2 == null)
				throw new ArgumentNullException("n2");

			if (n2.Length != 16)
				throw new ArgumentException("N2 must have a length of 16", "n2");

			if (a1 == null)
				throw new ArgumentNullException("a1");

			if (a1.Length != 7)
				throw new ArgumentException("A1 must have a length of 7", "a1");

			if (a2 == null)
				throw new ArgumentNullException("a2");

			if (a2.Length != 7)
				throw new ArgumentException("A2 must have a length of 7", "a2");

			// An intermediate key is derived first, as the CMAC of dhKey under a fixed 16-byte
			// key, and both outputs are CMACs keyed by it.
			var t = AesCmac(new byte[] { 0x6c, 0x88, 0x83, 0x91, 0xAA, 0xF5, 0xA5, 0x38, 0x60, 0x37, 0x0B, 0xDB, 0x5A, 0x60, 0x83, 0xBE }, dhKey);
			// The 53-byte message is laid out as the counter at 0, four constant bytes at 1-4, n1
			// at 5-20, n2 at 21-36, a1 at 37-43, a2 at 44-50 and the big-endian length at 51-52.
			byte[] m = new byte[53];
			// counter - 1 byte - set below for each key
			m[1] = 0x62; // btle
			m[2] = 0x74;
			m[3] = 0x6C;
			m[4] = 0x65;
			Array.Copy(n1, 0, m, 5, 16);
			Array.Copy(n2, 0, m, 21, 16);
			Array.Copy(a1, 0, m, 37, 7);
			Array.Copy(a2, 0, m, 44, 7);
			// length - 2 bytes
			// Specification: The length of the keys is given in octets and is 256 bits (0x100) for both the encryption and authentication keys.
			BufferAccess.WriteUInt16BigEndian((UInt16)256, m, 51);

			// Both keys use the same buffer, so the counter must be written just before each CMAC:
			// 0x00 yields macKey and 0x01 yields ltk. Swapping these steps would swap the keys.
			m[0] = 0x00;

			macKey = AesCmac(t, m);

			m[0] = 0x01;

			ltk = AesCmac(t, m);
		}

		/// <summary>
		/// Secure Connections from Bluetooth Core Specification 4.2, Volume 3, Part H, Chapter 2.2.8
		/// </summary>
		public static byte[] Function_f6(byte[] macKey, byte[] n1, byte[] n2, byte[] r, byte[] ioCap, byte[] a1, byte[] a2)
		{
			if (macKey == null)
				throw new ArgumentNullException("macKey");

			if (macKey.Length != 16)
				throw new ArgumentException("MacKey must have a length of 16", "macKey");

			if (n1 == null)
				throw new ArgumentNullException("n1");

			if (n1.Length != 16)
				throw new ArgumentException("N1 must have a length of 16", "n1");

			if (n2 == null)
				throw new ArgumentNullException("n2");

			if (n2.Length != 16)
				throw new ArgumentException("N2 must have a length of 16", "n2");

			if (r == null)
				throw new ArgumentNullException("r");

			if (r.Length != 16)
				throw new ArgumentException("R must have a length of 16", "r");

			if (ioCap == null)
				throw new ArgumentNullException("ioCap");

			if (ioCap.Length != 3)
				throw new ArgumentException("IoCap must have a length of 3", "ioCap");

			if (a1 == null)
				throw new ArgumentNullException("a1");

			if (a1.Length != 7)
				throw new ArgumentException("A1 must have a length of 7", "a1");

			if (a2 == null)
				throw new ArgumentNullException("a2");

			if (a2.Length != 7)
				throw new ArgumentException("A2 must have a length of 7", "a2");

			// The layout is n1 at 0-15, n2 at 16-31, r at 32-47, ioCap at 48-50, a1 at 51-57 and
			// a2 at 58-64, 65 bytes keyed by macKey.
			var m = new byte[65];

			Array.Copy(n1, 0, m, 0, 16);
			Array.Copy(n2, 0, m, 16, 16);
			Array.Copy(r, 0, m, 32, 16);
			Array.Copy(ioCap, 0, m, 48, 3);
			Array.Copy(a1, 0, m, 51, 7);
			Array.Copy(a2, 0, m, 58, 7);

			return AesCmac(macKey, m);
		}

		/// <summary>
		/// Secure Connections from Bluetooth Core Specification 4.2, Volume 3, Part H, Chapter 2.2.9
		/// </summary>
		/// <returns>The least significant 32 bits of the CMAC, from which the six digit code is derived</returns>
		public static byte[] Function_g2(byte[] u, byte[] v, byte[] x, byte[] y)
		{
			if (u == null)
				throw new ArgumentNullException("u");

			if (u.Length != 32)
				throw new ArgumentException("U must have a length of 32", "u");

			if (v == null)
				throw new ArgumentNullException("v");

			if (v.Length != 32)
				throw new ArgumentException("V must have a length of 32", "v");

			if (x == null)
				throw new ArgumentNullException("x");

			if (x.Length != 16)
				throw new ArgumentException("X must have a length of 16", "x");

			if (y == null)
				throw new ArgumentNullException("y");

			if (y.Length != 16)
				throw new ArgumentException("Y must have a length of 16", "y");

			// m is u, v and y (80 bytes); x is only the CMAC key and is not part of the message.
			byte[] m = new byte[80];

			Array.Copy(u, 0, m, 0, 32);
			Array.Copy(v, 0, m, 32, 32);
			Array.Copy(y, 0, m, 64, 16);

			byte[] X = AesCmac(x, m);

			// last four bytes of the CMAC
			byte[] result = new byte[sizeof(uint)];
			// Bytes 12-15 of an MSB-first value are its least significant 32 bits.
			Array.Copy(X, 12, result, 0, 4);

			return result;
		}

		// Specification reference: Bluetooth Core Specification 4.0, Volume 3, Part H, Chapter 2.2.5
		public static byte[] AesCmac(byte[] key, byte[] input)
		{
			// The method works on a copy because the last block is XORed with a subkey in place,
			// and the caller's array must not change.
			var m = new byte[input.Length];
			Array.Copy(input, m, input.Length);

			// L is AES of an all-zero block, since CBC with a zero IV over one block is a single
			// Function_e call. K1 is L shifted left one bit, with 0x87 XORed into the last byte
			// when the bit shifted out of L was set; K2 is derived from K1 the same way.
			byte[] l = AesCbcEncrypt(key, new byte[16], new byte[16]);
			byte[] k1 = Mulx(l);

			if ((l[0] & 0x80) == 0x80)
				k1[15] ^= 0x87;

			byte[] k2 = Mulx(k1);

			if ((k1[0] & 0x80) == 0x80)
				k2[15] ^= 0x87;

			// A non-empty message of whole blocks has K1 XORed into its last block. Any other
			// message is padded with 0x80 and then zeros to the next 16-byte boundary, and K2 is
			// used instead. For example, a 65-byte message gets 15 pad bytes and becomes 80 bytes,
			// and an empty one becomes a single block of 0x80 followed by zeros.
			if (m.Length != 0 && m.Length % 16 == 0)
			{
				for (int i = 0; i < k1.Length; i++)
					m[m.Length - 16 + i] ^= k1[i];
			}
			else
			{
				byte[] pad = new byte[16 - m.Length % 16];
				pad[0] = 0x80;
				m = m.Concat(pad).ToArray();

				for (int i = 0; i < k2.Length; i++)
					m[m.Length - 16 + i] ^= k2[i];
			}

			// The MAC is the final CBC block, so only the last 16 bytes of the chained output are
			// kept.
			var cbc = AesCbcEncrypt(key, new byte[16], m);

			byte[] result = new byte[16];
			Array.Copy(cbc, cbc.Length - result.Length, result, 0, result.Length);

			return result;
		}

		public static byte[] AesCbcEncrypt(byte[] key, byte[] iv, byte[] data)
		{
			// Each block is XORed with the previous ciphertext (the given iv for the first block)
			// and then encrypted, and iv is reassigned to the new ciphertext to continue the
			// chain. AesCmac always passes lengths that are multiples of 16.
			byte[] blockData = new byte[16];
			byte[] result = new byte[data.Length];
			Array.Copy(data, 0, result, 0, data.Length);

			for (int index = 0; index < data.Length; index += 16)
			{
				int length = Math.Min(data.Length - index, 16);

				for (int i = 0; i < length; i++)
					result[index + i] ^= iv[i];

				Array.Copy(result, index, blockData, 0, length);

				byte[] encrypted = Function_e(key, blockData);

				Array.Copy(encrypted, 0, result, index, length);

				iv = encrypted;
			}

			return result;
		}

		private static byte[] Mulx(byte[] msb)
		{
			byte[] result = new byte[msb.Length];
			byte carry = 0;

			// Shifts the whole array left by one bit, walking from the least significant byte
			// (last index) toward the first. The top bit of each byte carries into the byte before
			// it, and the top bit of byte 0 is dropped, which is why AesCmac checks that bit
			// itself. For example, { 0x01, 0x80 } becomes { 0x03, 0x00 }, and { 0x80, 0x01 }
			// becomes { 0x00, 0x02 } with the top bit lost.
			for (int i = msb.Length - 1; i >= 0; i--)
			{
				UInt16 t = (UInt16)(msb[i] << 1);
				result[i] = (byte)((t & 0x00FF) + carry);
				carry = (byte)((t & 0xFF00) >> 8);
			}

			return result;
		}
	}
}
