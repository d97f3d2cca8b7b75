/*
 * Bindable list entry that pairs a localised duration label with an integer code and a selection
 * flag. Changes to the label or the flag raise property-changed notifications through SetProperty.
 * The static factory builds a fixed list of five choices, so a view can show the labels and read
 * CValue from whichever entry is selected.
 */
using System.Collections.Generic;
using Helper.Models.Localisation;
using MvvmCross.Core.ViewModels;

namespace Home.Core.Models.Fan
{
    public class TrailingDurationItem : MvxNotifyPropertyChanged
    {
        private bool _isSelected;
        private MultiLocaString _text;

        /// <summary>
        /// This is a code for the choice, not the displayed number: the factory numbers the entries
        /// 0 to 4 by position, so 10 minutes gets code 4.
        /// </summary>
        public int CValue { get; private set; }
        
        public TrailingDurationItem(MultiLocaString text, int cValue, bool isSelected = false)
        {
            Text = text;
            CValue = cValue;
            IsSelected = isSelected;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public MultiLocaString Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }
        public static List<TrailingDurationItem> GetAvailableTrailingDurationItems(ILocaStringCache loca)
        {
            var items = new List<TrailingDurationItem>();
            // Each label fills "{0} {1}" with a count and a localised unit. 30 takes the plural
            // seconds key and 1 the singular minute key. Every entry starts unselected.
            items.Add(new TrailingDurationItem(new MultiLocaString("{0} {1}", 30, loca["_key_seconds"]), 0, false));
            items.Add(new TrailingDurationItem(new MultiLocaString("{0} {1}", 1, loca["_key_minute"]), 1, false));
            items.Add(new TrailingDurationItem(new MultiLocaString("{0} {1}", 2, loca["_key_minutes"]), 2, false));
            items.Add(new TrailingDurationItem(new MultiLocaString("{0} {1}", 5, loca["_key_minutes"]), 3, false));
            items.Add(new TrailingDurationItem(new MultiLocaString("{0} {1}", 10, loca["_key_minutes"]), 4, false));
            return items;
        }

    }
}
