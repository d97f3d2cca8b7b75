/*
 * Tints a seek bar's thumb drawable with SrcIn from a bound MvxColor. Updates where the target or
 * value is null are ignored, and the value must be an MvxColor.
 */
using Android.Graphics;
using Android.Widget;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Plugins.Color.Droid;

namespace Home.Droid.TargetBindings
{
    public class SeekBarThumbTintColorTargetBinding : BaseTargetBinding<SeekBar, MvvmCross.Platform.UI.MvxColor>
    {
        public static string PropertyName = "ThumbColor";

        public SeekBarThumbTintColorTargetBinding(object target) : base(target)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            if (target != null && value != null)
            {
                (target as SeekBar).Thumb.SetColorFilter(((MvvmCross.Platform.UI.MvxColor)value).ToAndroidColor(), PorterDuff.Mode.SrcIn);
            }
        }
    }
}
