namespace LinkTest.ViewModel
{
    public class ParityItem
    {
        private readonly string m_Description;
        private readonly System.IO.Ports.Parity m_Parity;

        public string Description { get { return m_Description; } }
        public System.IO.Ports.Parity Parity { get { return m_Parity; } }

        public ParityItem(System.IO.Ports.Parity parity)
        {
            m_Description = parity.ToString();
            m_Parity = parity;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
