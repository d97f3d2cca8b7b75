using System;

namespace Talralor.BleLibrary.Remote
{
	/// <summary>
	/// Mode and level are stored as plain ints with no range check. Combinations that are not
	/// listed only show up as unknown in Description.
	/// </summary>
	public class SecuritySet
	{
		private readonly int _mode;
		private readonly int _level;

		/// <summary>
		/// Security mode (1: Server security mode, 2: Server signing mode, 3: Unencrypted in both openSecurity)
		/// </summary>
		public int Mode
		{
			get { return _mode; }
		}

		/// <summary>
		/// Security level (1: No authentication and unencrypted (open link) [Server security mode], No authentication with data signing [Server signing mode)  
		/// 2: Unauthenticated pairing with encryption [Server security mode], Unauthenticated pairing with data signing [Server signing mode]
		/// 3: Authenticated pairing with encryption [Server security mode], Authenticated pairing with data signing [Server signing mode],
		/// 4: LESC authenticated pairing with encryption [Server security mode]
		/// </summary>
		public int Level
		{
			get { return _level; }
		}

		public string Description
		{
			get
			{
				// Only mode 1 with levels 1 to 4 and mode 2 with levels 1 to 2 have text. Every
				// other pair, including mode 3, falls through to the unknown string.
				if (_mode == 1)
				{
					switch (_level)
					{
						case 1:
							return "No security (No authentication and no encryption)";
						case 2:
							return "Unauthenticated pairing with encryption";
						case 3:
							return "Authenticated pairing with encryption";
						case 4:
							return "LESC Authenticated pairing with encryption";
					}
				}
				else if (_mode == 2)
				{
					switch (_level)
					{
						case 1:
							return "Unauthenticated pairing with data signing";
						case 2:
							return "Authenticated pairing with data signing";
					}
				}
				return "Unknown security mode/level)";
			}
		}

		/// <summary>
		/// BLE Link Security Mode and Level
		/// </summary>
		/// <param name="mode">Security mode (1: Server security mode, 2: Server signing mode, 3: Unencrypted in both openSecurity)</param>
		/// <param name="level">
		/// Security level (1: No authentication and unencrypted (open link) [Server security mode], No authentication with data signing [Server signing mode)  
		/// 2: Unauthenticated pairing with encryption [Server security mode], Unauthenticated pairing with data signing [Server signing mode]
		/// 3: Authenticated pairing with encryption [Server security mode], Authenticated pairing with data signing [Server signing mode],
		/// 4: LESC authenticated pairing with encryption [Server security mode]
		/// </param>
		public SecuritySet(int mode, int level)
		{
			_mode = mode;
			_level = level;
		}

		/// <summary>
		///  Checks security set parameter for equality.
		/// </summary>
		/// <param name="obj">Security set parameter to check.</param>
		/// <returns>True if security set parameters are equal, otherwise false.</returns>
		public override bool Equals(object obj)
		{
			var secSet = obj as SecuritySet;
			if (secSet == null)
				return false;

			return (secSet.Mode == Mode && secSet.Level == Level);
		}

		/// <summary>
		/// Calculates a hashcode based on the security set parameter.
		/// </summary>
		/// <returns>The calculated hash code.</returns>
		public override int GetHashCode()
		{
			return (((13 * 7) + Mode) * 7) + Level;
		}

		/// <summary>
		/// String representation of the security set parameter.
		/// </summary>
		public override string ToString()
		{
			// The interpolated text then goes through Format as a format string, so a brace inside
			// Description would throw.
			return string.Format($"Mode {Mode}, Level {Level} - {Description}");
		}
	}
}
