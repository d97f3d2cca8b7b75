namespace SensitivityTest.ViewModel
{
    /// <summary>
    /// A test duration in ms (as the test control takes it) in a selection list.
    /// </summary>
    public class DurationItem
    {
        public int Duration { get; }

        public DurationItem(int value)
        {
            Duration = value;
        }

        public override string ToString()
        {
            return string.Format("{0} ms", Duration);
        }
    }
}
