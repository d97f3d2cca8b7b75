using Talralor.Bluetooth.DirectTestMode;

namespace DirectTestMode.ViewModel
{
    /// <summary>
    /// A test PHY in a selection list.
    /// </summary>
    public class PhyItem
    {
        public Phy Phy { get; }

        public PhyItem(Phy value)
        {
            Phy = value;
        }

        public override string ToString()
        {
            return Utility.GetText(Phy);
        }
    }
}
