/*
 * Converts an MvxColor to a new Android ColorDrawable on each call, for bindings that expect a
 * drawable. A null colour yields null.
 */
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.UI;
using Android.Graphics;
using MvvmCross.Plugins.Color.Droid;
using System;
using Android.Graphics.Drawables;

namespace Home.Droid.ValueConverters
{
    public class MvxToNativeColorDrawableValueConverter : MvxValueConverter<MvxColor, ColorDrawable>
    {
        public const string Name = "ToNativeColorDrawable";

        protected override ColorDrawable Convert(MvxColor value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
                return new ColorDrawable(value.ToAndroidColor());
            return null;
        }
    }
}
