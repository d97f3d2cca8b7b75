namespace DirectTestMode.ViewModel
{
    /// <summary>
    /// A test channel (0-39) in a selection list.
    /// </summary>
    public class ChannelItem
    {
        public int Channel { get; }

        public ChannelItem(int value)
        {
            Channel = value;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1} MHz)", Channel, 2402 + 2 * Channel);
        }
    }
}
