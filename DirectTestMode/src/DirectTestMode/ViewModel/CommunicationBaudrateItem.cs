namespace DirectTestMode.ViewModel
{
    /// <summary>
    /// A serial baud rate in a selection list.
    /// </summary>
    public class CommunicationBaudrateItem
    {
        public int Baudrate { get; }

        public CommunicationBaudrateItem(int value)
        {
            Baudrate = value;
        }

        public override string ToString()
        {
            return Baudrate.ToString();
        }
    }
}
