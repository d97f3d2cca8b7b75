/*
 * Binds an MvxColor to a view's background colour. Targets that are not views are ignored. The
 * value is cast to MvxColor with no type check, so other value types are not accepted.
 */
using Android.Views;
using Home.Droid;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Plugins.Color.Droid;

namespace Home.Droid.TargetBindings
{
    public class MvxViewBackgroundTargetBinding : BaseTargetBinding<View, MvvmCross.Platform.UI.MvxColor>
    {
        public static string PropertyName = "Background";

        public MvxViewBackgroundTargetBinding(object target) : base(target)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            View view = target as View;
            if (view != null)
            {
                view.SetBackgroundColor(((MvvmCross.Platform.UI.MvxColor)value).ToAndroidColor());
            }
        }
    }
}
