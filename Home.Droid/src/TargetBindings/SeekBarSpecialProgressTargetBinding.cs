/*
 * Maps a SpecialProgress value onto a seek bar whose range is its width in pixels. The width is
 * split into equal segments, one per interval, and the value is placed proportionally inside the
 * segment of the interval that contains it.
 */
using Home.Core.Models.SpecialProgress;
using Home.Droid.Controls;

namespace Home.Droid.TargetBindings
{
    public class SeekBarSpecialProgressTargetBinding : BaseTargetBinding<CustomSeekBar, SpecialProgress>
    {
        public static string PropertyName = "SpecialProgress";

        public SeekBarSpecialProgressTargetBinding(object target) : base(target)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            if (target != null && value != null)
            {
                CustomSeekBar seekbar = target as CustomSeekBar;
                SpecialProgress progressdata = value as SpecialProgress;
                // The update is skipped until the bar has been laid out and has a width.
                if (seekbar != null && seekbar.Width > 0 && progressdata != null)
                {
                    int Progress = 0;
                    // This is integer division before the float conversion: a width of 1000 with 3
                    // intervals gives 333.
                    float barSegment = seekbar.Width / progressdata.Intervals.Count;
                    foreach (Interval interval in progressdata.Intervals)
                    {
                        if (interval.Contains(progressdata.Value))
                        {
                            // Example: width 900 with 3 intervals gives a segment of 300. A value
                            // of 15 in an interval with OrderCount 1, Min 10 and Width 20 gives
                            // 300 + 300 * 0.25 = 375. If no interval contains the value, progress
                            // stays 0.
                            float firstVal = barSegment * interval.OrderCount;
                            float secondVal = barSegment * ((float)(progressdata.Value - interval.Min) / (float)interval.Width);

                            Progress = (int)(firstVal + secondVal);
                            break;
                        }
                    }

                    // Min is reset before Max because the Max setter subtracts the current Min.
                    seekbar.Min = 0;
                    seekbar.Max = seekbar.Width;
                    seekbar.Progress = Progress;
                }
            }
        }
    }
}
