/*
 * Maps an integer status to a fixed percentage: 0 gives 5, 1 gives 25, 2 gives 58 and 3 gives 83.
 * Any other value, including a negative one, gives 100.
 */
using MvvmCross.Platform.Converters;
using System.Globalization;

namespace Home.Droid.ValueConverters
{
    public class FilterStatusValueConverter : MvxValueConverter<int, int>
    {
        public const string Name = "FilterStatus";
        protected override int Convert(int value, System.Type targetType, object parameter, CultureInfo culture)
        {
            int percentage = 100;

            if (value == 0) percentage = 5;
            else if (value == 1) percentage = 25;
            else if (value == 2) percentage = 58;
            else if (value == 3) percentage = 83;

            return percentage;
        }
    }
}
