using System.IO.Ports;

namespace DirectTestMode.ViewModel
{
    /// <summary>
    /// A serial parity in a selection list.
    /// </summary>
    public class CommunicationParityItem
    {
        public Parity Parity { get; }

        public CommunicationParityItem(Parity value)
        {
            Parity = value;
        }

        public override string ToString()
        {
            return Parity.ToString();
        }
    }
}
