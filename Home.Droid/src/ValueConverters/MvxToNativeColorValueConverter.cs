/*
 * Converts an MvxColor to an Android Color for bindings. The value is passed straight to
 * ToAndroidColor without a null check.
 */
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.UI;
using Android.Graphics;
using MvvmCross.Plugins.Color.Droid;
using System;

namespace Home.Droid.ValueConverters
{
    public class MvxToNativeColorValueConverter : MvxValueConverter<MvxColor, Color>
    {
        public const string Name = "ToNativeColor";

        protected override Color Convert(MvxColor value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToAndroidColor();
        }
    }
}
