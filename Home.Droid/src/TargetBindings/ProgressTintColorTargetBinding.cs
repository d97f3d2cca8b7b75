/*
 * Tints a progress bar's progress drawable with SrcIn from a bound MvxColor. Neither the target
 * nor the value is checked for null before use, and the value must be an MvxColor.
 */
using Android.Graphics;
using Android.Widget;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Plugins.Color.Droid;

namespace Home.Droid.TargetBindings
{
    public class ProgressTintColorTargetBinding : BaseTargetBinding<ProgressBar, MvvmCross.Platform.UI.MvxColor>
    {
        public static string PropertyName = "Color";

        public ProgressTintColorTargetBinding(object target) : base(target)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            (target as ProgressBar).ProgressDrawable.SetColorFilter(((MvvmCross.Platform.UI.MvxColor)value).ToAndroidColor(), PorterDuff.Mode.SrcIn);       
        }
    }
}
