/*
 * Chooses the input type for a password field. True gives a visible-password text field, so the
 * entry is shown; false gives a masked password field. Both include ClassText.
 */
using Android.Text;
using MvvmCross.Platform.Converters;
using System;

namespace Home.Droid.ValueConverters
{
    public class BoolToInputTypeValueConverter : MvxValueConverter<bool, InputTypes>
    {
        public const string Name = "BoolToInputType";

        protected override InputTypes Convert(bool value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            InputTypes type = InputTypes.TextVariationVisiblePassword | InputTypes.ClassText;
            if (!value)
            {
                type = InputTypes.TextVariationPassword | InputTypes.ClassText;
            }
            return type;
        }
    }
}
