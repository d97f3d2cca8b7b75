/*
 * Pairs a baud rate with its decimal text, which ToString returns so that lists and combo boxes
 * show the number.
 */
namespace LinkTest.ViewModel
{
    public class BaudrateItem
    {
        private readonly string m_Description;
        private readonly int m_Baudrate;

        public string Description { get { return m_Description; } }
        public int Baudrate { get { return m_Baudrate; } }

        public BaudrateItem(int baudrate)
        {
            // For example, a baud rate of 115200 gives the description "115200".
            m_Description = baudrate.ToString();
            m_Baudrate = baudrate;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
