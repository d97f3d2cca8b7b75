/*
 * Represents a connection's security as a mode and level pair and maps known pairs to readable
 * text. Equality, hashing and the nested comparer all use only Mode and Level. Two instances built
 * with the same numbers are therefore interchangeable as dictionary keys or in sets. Description
 * is recomputed from the two numbers on every read.
 */
using System.Collections.Generic;

namespace Talralor.Bluetooth.Adapter
{
    /// <summary>
    ///   Connection security
    /// </summary>
    public class ConnectionSecurity
    {
        /// <summary>
        /// ConnectionSecurity provides the comparison with ModeLevel for ConnectionSecurity.
        /// </summary>
        public static IEqualityComparer<ConnectionSecurity> ModeLevelComparer { get; } = new ModeLevelEqualityComparer();

        /// <summary>
        /// Mode
        /// </summary>
        public int Mode { get; }

        /// <summary>
        /// Level
        /// </summary>
        public int Level { get; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get
            {
                // Mode 1 knows levels 1 to 4 and mode 2 knows levels 1 and 2. Any other pair, such
                // as mode 1 level 5, falls out of the switch to the unknown text at the end.
                if (Mode == 1)
                {
                    switch (Level)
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
                else if (Mode == 2)
                {
                    // SIGNING
                    switch (Level)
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
        /// Create instance of <see cref="ConnectionSecurity"/>
        /// </summary>
        /// <param name="mode">Mode</param>
        /// <param name="level">Level</param>
        public ConnectionSecurity(int mode, int level)
        {
            Mode = mode;
            Level = level;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj == null)
            {
                return false;
            }

            // The check requires the exact same type, so a subclass instance never equals a base
            // instance, even with the same numbers.
            if (GetType() != obj.GetType())
            {
                return false;
            }

            // At this point obj is non-null and of this type, so both casts succeed and the lifted
            // comparisons reduce to plain Mode and Level equality.
            return Mode == (obj as ConnectionSecurity)?.Mode && Level == (obj as ConnectionSecurity)?.Level;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets Mode * 397 wrap instead of throwing in a checked build. For mode
                // 1, level 2 the result is 397 XOR 2 = 399.
                return (Mode * 397) ^ Level;
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // For example, mode 1, level 2 gives "Mode 1, Level 2 - Unauthenticated pairing with
            // encryption".
            return $"Mode {Mode}, Level {Level} - {Description}";
        }

        /// <summary>
        /// Applies the same rule as Equals and GetHashCode above, offered as a separate comparer
        /// for collections. Two nulls compare equal; one null against an instance does not.
        /// </summary>
        private sealed class ModeLevelEqualityComparer : IEqualityComparer<ConnectionSecurity>
        {
            public bool Equals(ConnectionSecurity x, ConnectionSecurity y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (x == null)
                {
                    return false;
                }

                if (y == null)
                {
                    return false;
                }

                if (x.GetType() != y.GetType())
                {
                    return false;
                }

                return x.Mode == y.Mode && x.Level == y.Level;
            }

            public int GetHashCode(ConnectionSecurity obj)
            {
                unchecked
                {
                    return (obj.Mode * 397) ^ obj.Level;
                }
            }
        }
    }
}
