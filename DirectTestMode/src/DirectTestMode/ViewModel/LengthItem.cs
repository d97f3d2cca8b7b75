namespace DirectTestMode.ViewModel
{
    /// <summary>
    /// A test packet payload length in bytes in a selection list.
    /// </summary>
    public class LengthItem
    {
        public int Length { get; }

        public LengthItem(int value)
        {
            Length = value;
        }

        public override string ToString()
        {
            return Length.ToString();
        }
    }
}
