using System.IO.Ports;

namespace DirectTestMode.ViewModel
{
    /// <summary>
    /// A serial handshake in a selection list.
    /// </summary>
    public class CommunicationHandshakeItem
    {
        public Handshake Handshake { get; }

        public CommunicationHandshakeItem(Handshake value)
        {
            Handshake = value;
        }

        public override string ToString()
        {
            return Handshake.ToString();
        }
    }
}
