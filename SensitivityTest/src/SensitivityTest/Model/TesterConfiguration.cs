/*
 * Holds a tester interface name as one settable string.
 */
using Talralor.DotNETLibrary.Communication.Serial.Driver;

namespace SensitivityTest.Model
{
    public class TesterConfiguration
    {
        public string Interface { get; set; }
    }
}
