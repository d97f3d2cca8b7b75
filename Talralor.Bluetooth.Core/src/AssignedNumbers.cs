/*
 * Looks up readable names for Bluetooth company identifiers, service UUIDs and characteristic
 * UUIDs in three static dictionaries. Each Get method returns the stored name, or null when the
 * key is absent. Each Try method calls the matching Get method and reports success by whether the
 * result is non-null. The static constructor runs the three initializers before any member is
 * first used.
 */
using System.Collections.Generic;

	namespace Talralor.Bluetooth.Core
	{
		public static partial class AssignedNumbers
		{
			/// <summary>
			/// Only this class can assign the property, but callers can still change the returned
			/// dictionary's entries.
			/// </summary>
			public static global::System.Collections.Generic.Dictionary<ushort, string> CompanyIdentifiers
			{
				get;
				private set;
			}

			public static global::System.Collections.Generic.Dictionary<Uuid, string> ServiceNames
			{
				get;
				private set;
			}

			public static global::System.Collections.Generic.Dictionary<Uuid, string> CharacteristicNames
			{
				get;
			private set;
			}

			/// <summary>
			/// Because success means non-null, an id stored with a null name reports false, just as
			/// a missing id does.
			/// </summary>
			public static bool TryGetCompanyIdentifier(ushort id, out string identifier)
			{
				identifier = AssignedNumbers.GetCompanyIdentifier(id);
				bool result;
				if (identifier != null)
				{
					result = true;
				}
				else
				{
					result = false;
				}
				return result;
			}

			/// <summary>
			/// Uses TryGetValue, so a missing id gives null instead of a KeyNotFoundException.
			/// </summary>
			public static string GetCompanyIdentifier(ushort id)
			{
				string result;
				if (AssignedNumbers.CompanyIdentifiers.TryGetValue(id, out result))
				{
					result = result;
				}
				else
				{
					result = null;
				}
				return result;
			}

			public static bool TryGetServiceName(Uuid uuid, out string name)
			{
				name = AssignedNumbers.GetServiceName(uuid);
				bool result;
				if (name != null)
				{
					result = true;
				}
				else
				{
					result = false;
				}
				return result;
			}

			public static string GetServiceName(Uuid uuid)
			{
				string result;
				if (AssignedNumbers.ServiceNames.TryGetValue(uuid, out result))
				{
					result = result;
				}
				else
				{
					result = null;
				}
				return result;
			}

			public static bool TryGetCharacteristicName(Uuid uuid, out string name)
			{
				name = AssignedNumbers.GetCharacteristicName(uuid);
				bool result;
				if (name != null)
				{
					result = true;
				}
				else
				{
					result = false;
				}
				return result;
			}

			public static string GetCharacteristicName(Uuid uuid)
			{
				string result;
				if (AssignedNumbers.CharacteristicNames.TryGetValue(uuid, out result))
				{
					result = result;
				}
				else
				{
					result = null;
				}
				return result;
			}

			/// <summary>
			/// Runs once per application domain, before the first access to any member.
			/// </summary>
			static AssignedNumbers()
			{
				AssignedNumbers.InitializeCompanyIdentifiers();
				AssignedNumbers.InitializeServiceNames();
				AssignedNumbers.InitializeCharacteristicNames();
			}
		}
	}
