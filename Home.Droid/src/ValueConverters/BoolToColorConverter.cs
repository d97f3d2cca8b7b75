/*
 * An MvvmCross value converter that turns a bool into an Android color. It picks one of two
 * MvvmCross colors supplied as a Param object in the binding parameter.
 */
using System;
using System.Globalization;
using Android.Graphics;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.UI;
using MvvmCross.Plugins.Color.Droid;

namespace Home.Droid.ValueConverters
{
    public class BoolToColorConverter : MvxValueConverter<bool, Android.Graphics.Color>
    {
        public class Param
        {
            public MvxColor OnFalseColor { get; private set; }
            public MvxColor OnTrueColor { get; private set; }

            public Param(MvxColor falseColor, MvxColor trueColor)
            {
                OnFalseColor = falseColor;
                OnTrueColor = trueColor;
            }
        }

        public const string Name = "BoolToColor";
        protected override Android.Graphics.Color Convert(bool value,
                                              Type targetType,
                                              object parameter,
                                              CultureInfo culture)
        {
            // Red is returned whenever the parameter is missing or is not a Param.
            var result = MvxColors.Red.ToAndroidColor();
            if (parameter is Param param)
            {
                // true selects OnTrueColor and false selects OnFalseColor, each converted to an
                // Android color.
                result = value ? param.OnTrueColor.ToAndroidColor() : param.OnFalseColor.ToAndroidColor();
            }

            return result;
        }
    }
}
