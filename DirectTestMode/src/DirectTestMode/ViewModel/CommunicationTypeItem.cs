using Talralor.Bluetooth.DirectTestMode;

namespace DirectTestMode.ViewModel
{
    /// <summary>
    /// A named pair of protocol and specification in a selection list.
    /// </summary>
    public class CommunicationTypeItem
    {
        public string Name { get; }

        public Protocol Protocol { get; }

        public Specification Specification { get; }

        public CommunicationTypeItem(string name, Protocol protocol, Specification specification)
        {
            Name = name;
            Protocol = protocol;
            Specification = specification;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
