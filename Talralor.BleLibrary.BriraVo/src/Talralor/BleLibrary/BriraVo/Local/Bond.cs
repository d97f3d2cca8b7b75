using System;
using System.Linq;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Newtonsoft.Json;

namespace Talralor.BleLibrary.BriraVo.Local
{
	/// <summary>
	/// One paired peer's keys, saved as JSON; Auth, Ltk and Irk are stored through the byte-valued
	/// Json properties below.
	/// </summary>
	public class Bond : IBond
	{
		#region Properties
		[JsonIgnore]
		public bool Mitm {
			// Bit 2 of the auth flags is the MITM-protection flag.
			get { return ((byte) Auth & 0x04) != 0; }
		}

		[JsonIgnore]
		public bool Lesc {
			// Bit 3 of the auth flags marks LE Secure Connections pairing.
			get { return ((byte) Auth & 0x08) != 0; }
		}

		[JsonIgnore]
		public int KeySize {
			get { return Ltk.KeySize; }
		}

		/// <summary>
		/// Path of the .bond file backing this bond; not serialized, set on load or after a write.
		/// </summary>
		[JsonIgnore]
		internal string Filename { get; set; }

		[JsonIgnore]
		public string Title {
			get { return !string.IsNullOrEmpty(Name) ? Name : "(no name)"; }
		}

		[JsonIgnore]
		public string Details {
			get { return $"Mitm:{(Mitm ? "Yes" : "No")} Lesc:{(Lesc ? "Yes" : "No")} Keysize:{KeySize}"; }
		}

		[JsonIgnore]
		internal GapAuth Auth { get; private set; }
		[JsonIgnore]
		internal GapcLtk Ltk { get; private set; }
		[JsonIgnore]
		internal GapcIrk Irk { get; private set; }

		#region Json

		[JsonProperty(PropertyName = "Name")]
		internal string Name { get; set; }

		[JsonProperty(PropertyName = "Auth")]
		internal byte JsonAuth {
			get { return (byte) Auth; }
			set { Auth = (GapAuth) value; }
		}

		[JsonProperty(PropertyName = "Ltk")]
		internal byte[] JsonLtk {
			// Saves the encoded LTK bytes; the setter decodes them from offset 0, so both sides
			// must use the same layout.
			get { return Ltk.Encode().ToArray(); }
			set
			{
				int offset = 0;
				Ltk = new GapcLtk(value, ref offset);
			}
		}

		[JsonProperty(PropertyName = "Irk")]
		internal byte[] JsonIrk {
			get { return Irk.Encode().ToArray(); }
			set
			{
				int offset = 0;
				Irk = new GapcIrk(value, ref offset);
			}
		}
		#endregion

		#endregion

		#region Constructors
		/// <summary>
		/// Needed for JSON deserialization; Auth, Ltk and Irk stay unset until the Json setters
		/// run.
		/// </summary>
		public Bond() {}

		/// <summary>
		/// Creates a bond
		/// </summary>
		/// <param name="name">A name, no real value, just for us so we can see which bond info we are working with</param>
		/// <param name="gapAuth">Authentication information</param>
		/// <param name="irk">Identity resolving key</param>
		/// <param name="ltk">Long term key</param>
		public Bond(string name, GapAuth gapAuth, GapcIrk irk, GapcLtk ltk)
		{
			Name = name;
			Auth = gapAuth;
			Irk = irk;
			Ltk = ltk;
		}

		#endregion

		#region Equals
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;
			var b = (Bond) obj;
			// Compares Name, auth flags and the MITM/LESC/key-size summary only, not key bytes, so
			// two bonds with equal keys but different names differ, and a null Name throws.
			return Name.Equals(b.Name) && Title.Equals(b.Title) && Auth.Equals(b.Auth) && Details.Equals(b.Details);
		}
		#endregion
	}
}
