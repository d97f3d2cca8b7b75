/*
 * Turns a connection's fixed mode and level bytes into descriptive text by matching them against
 * ArrayLoader values and returning a string-table entry.
 */
using App.BleOperations;
namespace Talralor.BleLibrary.Remote
{
    public class ConnectionSecurity : IConnectionSecurity
    {
        public ConnectionSecurity(byte mode, byte level)
        {
            Mode = mode;
            Level = level;
        }
        public byte Mode { get; }
        public byte Level { get; }
        public string Description
        {
            get
            {
                if (Mode == ArrayLoader.GetInt(3))
                {
                    // Level is read as an offset from the value the mode matched: a level two
                    // above it gives offset 2 and entry 4307, while negative or larger offsets
                    // fall to the default.
                    switch (Level - ArrayLoader.GetInt(3))
                    {
                        case 0: return StringTable.GetString(4473);
                        case 1: return StringTable.GetString(4235);
                        case 2: return StringTable.GetString(4307);
                        case 3: return StringTable.GetString(4345);
                    }
                    return StringTable.GetString(4220);
                }
                // This mode accepts only two levels; any other pair reaches the shared fallback.
                if (Mode == ArrayLoader.GetInt(5))
                {
                    if (Level == ArrayLoader.GetInt(5)) return StringTable.GetString(4180);
                    if (Level == ArrayLoader.GetInt(3)) return StringTable.GetString(4098);
                }
                return StringTable.GetString(4220);
            }
        }
    }
}
