namespace LinkTest.ViewModel
{
    public class DongleTypeItem
    {
        private readonly string m_Description;
        private readonly LinkTest.Model.DongleType m_DongleType;

        public string Description { get { return m_Description; } }
        public LinkTest.Model.DongleType DongleType { get { return m_DongleType; } }

        public DongleTypeItem(string description, LinkTest.Model.DongleType dongleType)
        {
            m_Description = description;
            m_DongleType = dongleType;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
