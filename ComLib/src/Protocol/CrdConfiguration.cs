/*
 * Holds a settable initial value and an output inversion flag.
 */
namespace ComLib.Protocol
{
    public class CrdConfiguration
    {
        public uint InitValue { get; set; }

        public bool InvertOutput { get; set; }
    }
}
