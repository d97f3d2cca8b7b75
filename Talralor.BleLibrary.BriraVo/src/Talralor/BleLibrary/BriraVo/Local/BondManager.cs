/*
 * Keeps an in-memory list of bonds and finds them by address or key. The list is loaded from the
 * "*.bond" JSON files in a storage folder at construction, and each added bond is written back as
 * its own file, but only when that folder exists. Public and static addresses are matched by
 * address type and bytes. Resolvable private addresses are matched by recomputing their 24-bit
 * hash with each bond's IRK using single-block AES-128. Every list access locks the list itself,
 * while file IO and event raising happen outside the lock. Additions and removals are announced
 * through the central's adapter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.Remote;
using Talralor.DotNETLibrary.Log;
using Newtonsoft.Json;

namespace Talralor.BleLibrary.BriraVo.Local
{
	internal sealed class BondManager : IBondManager, IDisposable
	{
		#region Fields
		private readonly List<Bond> _bondList;
		private readonly ILog _log = LogManager.GetLogger(typeof (BondManager));
		#endregion

		#region Properties
		public ILog Log {
			get { return _log; }
		}

		public IEnumerable<IBond> BondList {
			get {
				lock (_bondList)
				{
					// Returns a copy made under the lock, so callers can enumerate it while other
					// threads add or remove bonds.
					return new List<IBond>(_bondList);
				}
			}
		}

		private Central Central { get; set; }

		public string BondPath { get; private set; }
		#endregion

		#region Events
		public event EventHandler<BondAddedEventArgs> BondAdded = delegate { };
		public event EventHandler<BondRemovedEventArgs> BondRemoved = delegate { };
		public event EventHandler<BondUpdatedEventArgs> BondUpdated = delegate { };
		#endregion

		#region Constructors
		public BondManager(Central central, string storagePath)
		{
			Central = central;
			BondPath = storagePath;
			_bondList = new List<Bond>();

			CreateBondingList();
		}

		private void CreateBondingList()
		{
			// Without a configured, existing folder the manager works in memory only, and nothing
			// is loaded.
			if (!IsBondStorageEnabled())
				return;

			try
			{
				// create bonding array
				foreach (string file in Directory.GetFiles(BondPath, "*.bond"))
				{
					// Each file has its own try, so an unreadable file is logged and skipped while
					// the rest still load.
					try
					{
						Bond b = ReadBondingFile(file);
						b.Filename = file;
						_bondList.Add(b);
					}
					catch (Exception e)
					{
						Log.Error($"Failed to read bonding file '{file}'", e);
					}
				}
			}
			catch (Exception e)
			{
				Log.Error("Failed to search bonding files", e);
			}
		}
		#endregion

		#region DeleteBond
		public void DeleteBond(IBond bond)
		{
			lock (_bondList)
			{
				// Remove uses Bond.Equals, which compares name, title, auth flags and details
				// rather than keys. If nothing was removed, no file is deleted and no event is
				// raised.
				if (!_bondList.Remove((Bond) bond))
					return;
			}

			if (IsBondStorageEnabled())
			{
				try
				{
					File.Delete(((Bond) bond).Filename);
				}
				catch (Exception e)
				{
					Log.Error($"Failed to delete bonding file '{((Bond) bond).Filename}'", e);
				}
			}

			Central.Adapter.TriggerEvent(BondRemoved, this, new BondRemovedEventArgs(bond));
		}

		public async Task DeleteBondAsync(IBond bond)
		{
			// Runs the synchronous delete on a thread-pool thread.
			await Task.Run(() => { DeleteBond(bond); });
		}

		public IBond SearchBond(BluetoothAddress serverAddress)
		{
			var addr = serverAddress.ConvertToBriraVo();
			return SearchBond(addr);
		}

		#endregion

		#region IO

		private bool IsBondStorageEnabled()
		{
			return BondPath != null && Directory.Exists(BondPath);
		}

		internal bool AddBond(IBond bond)
		{
			// A bond already stored for the same identity address is deleted first, with its file
			// and a BondRemoved event, so the new bond replaces it.
			var oldBond = SearchBond(((Bond) bond).Irk.Addr);
			if (oldBond != null)
				DeleteBond(oldBond);

			lock (_bondList)
			{
				// Contains also uses Bond.Equals, so a bond equal by name, auth and details to a
				// listed one is refused with false.
				if (_bondList.Contains((Bond) bond))
					return false;
				_bondList.Add((Bond) bond);
			}

			if (IsBondStorageEnabled())
			{
				try
				{
					// The file name comes from the current time, so each save normally gets a new
					// file.
					var filePath = Path.Combine(BondPath, NextFilename());
					WriteBondingFile(filePath, (Bond) bond);
					((Bond) bond).Filename = filePath;
				}
				catch (Exception e)
				{
					// A storage failure is only logged; the bond stays in memory and BondAdded is
					// still raised.
					Log.Warn("Failed to store bonding information", e);
				}
			}

			Central.Adapter.TriggerEvent(BondAdded, this, new BondAddedEventArgs(bond));
			return true;
		}


		#endregion

		#region Search

		/// <summary>
		/// Searches bonding list
		/// </summary>
		/// <param name="searchAddress">Search address</param>
		/// <returns>Bonding object if address was found, otherwise null</returns>
		internal Bond SearchBond(GapBdaddr searchAddress)
		{
			lock (_bondList)
			{
				// search in lists
				foreach (var bond in _bondList)
				{
					// A match needs both the same address type and identical address bytes; the
					// first match in list order is returned.
					if (bond.Irk.Addr.AddrType == searchAddress.AddrType && bond.Irk.Addr.Addr.ArrayInst.SequenceEqual(searchAddress.Addr.ArrayInst))
					{
						return bond;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Search bonding list for key
		/// </summary>
		/// <param name="searchKey">Key to find</param>
		/// <returns>Bonding object if KEY was found, otherwise null</returns>
		internal Bond SearchBond(GapSecKey searchKey)
		{
			lock (_bondList)
			{
				// search in lists
				foreach (var bond in _bondList)
				{
					// Compares the stored IRK bytes with the given key bytes; the first equal bond
					// is returned.
					if (bond.Irk.Irk.ArrayInst.SequenceEqual(searchKey.ArrayInst))
					{
						return bond;
					}
				}
			}
			return null;
		}
		#endregion

		#region GenerateXxx
		private string NextFilename()
		{
			// Uses local time down to milliseconds plus the ".bond" extension that
			// CreateBondingList searches for.
			return "bonding_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".bond";
		}
		#endregion

		#region Lookup
		internal Bond LookupBond(BluetoothAddress address)
		{
			// Public and random static addresses are compared directly and resolvable ones through
			// IRK hashing. Unknown addresses match nothing, and any other type throws.
			switch (address.Type)
			{
				case BluetoothAddressType.RandomStatic:
				case BluetoothAddressType.Public:
					lock (_bondList)
					{
						foreach (var bond in _bondList)
						{
							var addr = address.ConvertToBriraVo();
							if (bond.Irk.Addr.AddrType == addr.AddrType && bond.Irk.Addr.Addr.ArrayInst.SequenceEqual(addr.Addr.ArrayInst))
							{
								return bond;
							}
						}
					}
					return null;
				case BluetoothAddressType.Unknown:
					return null;
				case BluetoothAddressType.RandomResolvable:
					lock (_bondList)
					{
						foreach (var bond in _bondList)
						{
							// Each bond's IRK is tried in list order until one reproduces the
							// address's hash.
							if (ResolveAddress(bond.Irk.Irk.ArrayInst, address))
							{
								return bond;
							}
						}
					}
					return null;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
		}
		#endregion

		#region JSON

		private Bond ReadBondingFile(string filename)
		{
			Bond bond = null;

			using (StreamReader file = File.OpenText(filename))
			{
				var serializer = new JsonSerializer { Formatting = Formatting.Indented };
				bond = (Bond) serializer.Deserialize(file, typeof(Bond));
			}

			return bond;
		}

		private void WriteBondingFile(string filename, Bond bond)
		{
			using (StreamWriter file = File.CreateText(filename))
			{
				var serializer = new JsonSerializer { Formatting = Formatting.Indented };
				serializer.Serialize(file, bond);
			}
		}
		#endregion

		#region Resolvable Lookup
		private static bool ResolveAddress(byte[] irk, BluetoothAddress resolvableRemoteAddress)
		{
			if (resolvableRemoteAddress.Type != BluetoothAddressType.RandomResolvable)
				throw new Exception("Address is not resolvable");

			// IRK is little endian, convert it to big endian
			var irkBigEndian = new byte[16];
			// The 16-byte buffer holds a 128-bit key; the reversed copy is used as the AES key.
			Array.Copy(irk, 0, irkBigEndian, 0, irk.Length);
			Array.Reverse(irkBigEndian);

			var randomNumber = new byte[16];
			// Address bytes 0 to 2 are taken as the random part and placed in bytes 13 to 15 of an
			// all-zero 16-byte block, padding them to 128 bits.
			Array.Copy(resolvableRemoteAddress.Address, 0, randomNumber, 13, 3);
			var hash = new byte[3];
			// The last three bytes of the encrypted block form the computed hash, which must equal
			// address bytes 3 to 5 for the address to resolve.
			Array.Copy(Encrypt(randomNumber, irkBigEndian), 13, hash, 0, 3);

			var givenHash = new byte[3];
			Array.Copy(resolvableRemoteAddress.Address, 3, givenHash, 0, 3);

			if (hash.SequenceEqual(givenHash))
			{
				// address resolved
				return true;
			}

			// address did not resolve
			return false;
		}

		private static byte[] Encrypt(byte[] src, byte[] key)
		{
			var aesAlg = Aes.Create();
			aesAlg.KeySize = 128;
			aesAlg.Key = key;
			aesAlg.BlockSize = 128;
			aesAlg.Mode = CipherMode.ECB;
			// The input is exactly one 16-byte block, so zero padding adds nothing and ECB with a
			// zero IV performs a single plain AES block encryption.
			aesAlg.Padding = PaddingMode.Zeros;
			aesAlg.IV = new byte[16];

			var tr = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
			return tr.TransformFinalBlock(src, 0, src.Length);
		}
		#endregion
	}
}
