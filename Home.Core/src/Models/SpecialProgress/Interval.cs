/*
 * Half-open integer range [Min, Max) with an ordering number. The constructor throws on empty or
 * reversed bounds, so Width is always at least 1.
 */
namespace Home.Core.Models.SpecialProgress
{
    public class Interval
    {
        public int OrderCount{ get; private set; }
        public int Min { get; private set; }
        public int Max { get; private set; }

        public Interval(int order, int min, int max)
        {
            if (max <= min)
                throw new System.Exception(string.Format("Invalid interval defined with [{0}, {1}]", min, max));

            OrderCount = order;
            Min = min;
            Max = max;
        }

        public bool Contains(int value)
        {
            // Max is excluded, so [0, 10) contains 9 but not 10.
            return value >= Min && value < Max;
        }

        public int Width
        {
            get { return Max - Min; }
        }
    }
}
