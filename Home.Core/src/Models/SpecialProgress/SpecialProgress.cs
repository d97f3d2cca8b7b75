/*
 * Progress value spread across a sequence of intervals. The intervals are sorted by OrderCount,
 * and the overall range runs from the first interval's Min to the last interval's Max. The
 * constructor clamps the given progress into that range once, and Value never changes afterwards.
 */
using System.Collections.Generic;
using System.Linq;

namespace Home.Core.Models.SpecialProgress
{
    public class SpecialProgress
    {
        public List<Interval> Intervals { get; private set; }
        public int Value { get; private set; }

        public SpecialProgress(List<Interval> intervals, int progress)
        { 
            if (intervals.Count == 0)
                throw new System.Exception("You have to specify correct intervals for the SpecialProgress.");
            
            // Sorting must come before clamping, because Min and Max read the first and last
            // intervals.
            Intervals = intervals.OrderBy(o => o.OrderCount).ToList();
            Value = EnsureIsInOneOfIntervals(progress);
        }

        public int Min
        {
            get { return Intervals.FirstOrDefault().Min; }
        }

        public int Max
        {
            get { return Intervals.LastOrDefault().Max; }
        }

        /// <summary>
        /// Clamps to [Min, Max - 1] because Max is exclusive. With a range of 0 to 100, an input of
        /// 150 becomes 99 and -5 becomes 0.
        /// </summary>
        private int EnsureIsInOneOfIntervals(int progress)
        {
            if (progress < Min)
            {
                return Min;
            }
            else if (progress >= Max)
            {
                return Max - 1;
            }
            return progress;
        }
    }
}
