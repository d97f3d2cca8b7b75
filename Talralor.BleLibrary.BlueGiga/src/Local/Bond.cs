/*
 * Records one stored bonding by its slot index, with the MITM flag and key size used for display;
 * Lesc stays false, and only the bond manager can change the security fields.
 */
using Talralor.BleLibrary.Local;

namespace Talralor.BleLibrary.BlueGiga.Local
{
	public class Bond : IBond
	{
		#region IBond Members
		public bool Mitm
		{
			get;
			private set;
		}

		public bool Lesc
		{
			get;
			private set;
		}
		
		public int KeySize
		{
			get;
			private set;
		}

		public string Title
		{
			get { return string.Format("Bond #{0}", Index); }
		}

		public string Details
		{
			get { return string.Format("Mitm:{0}, Keysize:{1}", Mitm ? "Yes" : "No", KeySize); }
		}
		#endregion

		public byte Index
		{
			get;
		}

		public Bond(byte index, bool mitm, int keySize)
		{
			Index = index;
			Mitm = mitm;
			Lesc = false;
			KeySize = keySize;
		}

		/// <summary>
		/// Index is left untouched, so an updated bond keeps its place and identity in the
		/// manager's list.
		/// </summary>
		internal void Update(bool mitm, int keySize)
		{
			Mitm = mitm;
			KeySize = keySize;
		}
	}
}
