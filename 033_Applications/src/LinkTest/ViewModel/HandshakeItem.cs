namespace LinkTest.ViewModel
{
    public class HandshakeItem
    {
        private readonly string m_Description;
        private readonly System.IO.Ports.Handshake m_Handshake;

        public string Description { get { return m_Description; } }
        public System.IO.Ports.Handshake Handshake { get { return m_Handshake; } }

        public HandshakeItem(System.IO.Ports.Handshake handshake)
        {
            m_Description = handshake.ToString();
            m_Handshake = handshake;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
