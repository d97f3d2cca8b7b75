/*
 * Holds a fixed security mode and level pair for a remote connection and turns that pair into
 * readable text.
 */
namespace Talralor.BleLibrary.Remote
{
    public class ConnectionSecurity : IConnectionSecurity
    {
        private readonly byte mode; //Mode
        private readonly byte level; //Level

        public byte Mode
        {
            get { return mode; }
        }

        public byte Level
        {
            get { return level; }
        }

        /// <summary>
        /// Compares the exact mode and level pair against a fixed set of cases and returns the
        /// first match; the text is rebuilt on every read and is not cached.
        /// </summary>
        public string Description
        {
            get
            {
                if (Mode == 1 && Level == 1)
                    return "No security (no authentication and no encryption)";
                if (Mode == 1 && Level == 2)
                    return "Unauthenticated pairing with encryption";
                if (Mode == 1 && Level == 3)
                    return "Authenticated pairing with encryption";
                if (Mode == 1 && Level == 4)
                    return "Authenticated LE Secure Connections pairing with encryption using a 128-bit strength encryption key";
                // Mode 2 uses data signing rather than encryption, so its wording differs from
                // mode 1.
                if (Mode == 2 && Level == 1)
                    return "Unauthenticated pairing with data signing";
                if (Mode == 2 && Level == 2)
                    return "Authenticated pairing with data signing";
                // Any other pair ends up here, for example mode 2 with level 3, or mode 0 with any
                // level.
                return "unknown";
            }
        }

        /// <summary>
        /// Both values are stored as given with no range check, so unlisted pairs are accepted and
        /// only show up as "unknown" in Description.
        /// </summary>
        public ConnectionSecurity(byte mode, byte level)
        {
            this.mode = mode;
            this.level = level;
        }
    }
}
