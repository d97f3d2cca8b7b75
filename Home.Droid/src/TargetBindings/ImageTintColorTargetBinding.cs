/*
 * Tints an ImageView with SrcIn, which paints the bound colour only where the image has pixels. A
 * null target or value leaves the view unchanged. A value that is not an MvxColor is unboxed as an
 * Android Color.
 */
using Android.Graphics;
using Android.Widget;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Plugins.Color.Droid;

namespace Home.Droid.TargetBindings
{
    public class ImageTintColorTargetBinding : BaseTargetBinding<ImageView, MvvmCross.Platform.UI.MvxColor>
    {
        public static string PropertyName = "ColorFilter";

        public ImageTintColorTargetBinding(object target) : base(target)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            if(target != null && value != null)
            {
                if(value is MvvmCross.Platform.UI.MvxColor)
                    (target as ImageView).SetColorFilter(((MvvmCross.Platform.UI.MvxColor)value).ToAndroidColor(), PorterDuff.Mode.SrcIn);
                else
                    (target as ImageView).SetColorFilter((Color)value, PorterDuff.Mode.SrcIn);
            }
        }
    }
}
