using SensitivityTest.Model;

namespace SensitivityTest.ViewModel
{
    /// <summary>
    /// A test direction in a selection list.
    /// </summary>
    public class DirectionItem
    {
        public Direction Direction { get; }

        public DirectionItem(Direction value)
        {
            Direction = value;
        }

        public override string ToString()
        {
            return Direction.ToString();
        }
    }
}
