/*
 * Turns a drawable name into its resource id by reflection. Both "Resource.Drawable." and
 * "Resource.Id." are removed wherever they occur, and the remaining name is always looked up among
 * the drawables.
 */
using MvvmCross.Platform.Converters;
using System;

namespace Home.Droid.ValueConverters
{
    public class StringToRessourceIdValueConverter : MvxValueConverter<string, int>
    {
        public const string Name = "StringToRessourceId";
        protected override int Convert(string value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string idName = value.Replace("Resource.Drawable.", "").Replace("Resource.Id.", "");
            return (int)typeof(Resource.Drawable).GetField(idName).GetValue(null);
        }
    }
}
