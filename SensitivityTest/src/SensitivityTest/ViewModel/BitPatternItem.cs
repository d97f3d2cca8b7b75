using Talralor.Bluetooth.DirectTestMode;

namespace SensitivityTest.ViewModel
{
    /// <summary>
    /// A test packet payload in a selection list.
    /// </summary>
    public class BitPatternItem
    {
        public BitPattern BitPattern { get; }

        public BitPatternItem(BitPattern value)
        {
            BitPattern = value;
        }

        public override string ToString()
        {
            return Utility.GetText(BitPattern);
        }
    }
}
