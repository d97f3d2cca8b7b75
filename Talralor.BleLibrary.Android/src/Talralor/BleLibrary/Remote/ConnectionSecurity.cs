using System;

namespace Talralor.BleLibrary.Remote
{
    /// <summary>
    /// Pairs an LE security mode with a level and gives a readable name for the known combinations.
    /// </summary>
    public class ConnectionSecurity : IConnectionSecurity
    {
        public byte Mode { get; }

        public byte Level { get; }

        public String Description
        {
            get
            {
                // Each check needs both mode and level, so mode 2 level 3 or any mode above 2
                // falls through to the last line.
                if (this.Mode == 1 && this.Level == 1)
                {
                    return "No encryption and no authentication";
                }

                if (this.Mode == 1 && this.Level == 2)
                {
                    return "Unauthenticated pairing with encryption";
                }

                if (this.Mode == 1 && this.Level == 3)
                {
                    return "Authenticated pairing with encryption";
                }

                if (this.Mode == 1 && this.Level == 4)
                {
                    return "Authenticated LE Secure Connections pairing with encryption";
                }

                if (this.Mode == 2 && this.Level == 1)
                {
                    return "Signed WRITE mode with unauthenticated signing";
                }

                if (this.Mode == 2 && this.Level == 2)
                {
                    return "Signed WRITE mode with authenticated signing";
                }

                // This is the fallback for every pair not listed above, including mode 0 or level
                // 0.
                return "No access modes to perform the requested operation on an attribute";
            }
        }

        public ConnectionSecurity(byte mode, byte level)
        {
            this.Mode = mode;
            this.Level = level;
        }
    }
}
