namespace DirectTestMode.ViewModel
{
    /// <summary>
    /// A transmit power level in dBm in a selection list.
    /// </summary>
    public class TxPowerItem
    {
        public int Level { get; }

        public TxPowerItem(int value)
        {
            Level = value;
        }

        public override string ToString()
        {
            return string.Format("{0} dBm", Level);
        }
    }
}
