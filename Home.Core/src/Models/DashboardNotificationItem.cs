/*
 * Immutable entry for a dashboard notification: an icon name, its colour and a localisable label,
 * all set once in the constructor.
 */
using Helper.Models.Localisation;
using MvvmCross.Platform.UI;

namespace Home.Core.Models
{
    public class DashboardNotificationItem
    {
        public string Icon { get; private set; }
        public MvxColor IconColor { get; private set; }
        public LocalizableString Name { get; private set; }

        public DashboardNotificationItem(string icon, MvxColor iconColor, LocalizableString name)
        {
            Icon = icon;
            IconColor = iconColor;
            Name = name;
        }
    }
}
