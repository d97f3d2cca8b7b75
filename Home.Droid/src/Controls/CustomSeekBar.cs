/*
 * Extends the platform seek bar with a lower bound. Min is kept in a field, and Max and Progress
 * are shifted by it before they reach the base bar, so the base range always starts at zero.
 * Callers must set Min before Max, because the shift is applied only when Max is assigned.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using System;

namespace Home.Droid.Controls
{
    [Register("CustomSeekBar")]
    public class CustomSeekBar : SeekBar
    {
        private int _min;

        public CustomSeekBar(Context context) : base(context)
        {
        }

        public CustomSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public CustomSeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected CustomSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int Min
        {
            get => _min;
            set => _min = value;
        }

        public override int Max
        {
            get => base.Max;
            // The base bar stores value - Min, and the getter does not add Min back. With Min 10,
            // setting Max to 50 reads back as 40.
            set => base.Max = value - Min;
        }

        /// <summary>
        /// The setter subtracts Min and the getter adds it back, so reading Progress returns the
        /// value that was set.
        /// </summary>
        public override int Progress
        {
            get => base.Progress + Min;
            set => base.Progress = value - Min;
        }
    }
}
