/*
 * Colour choice for a device, bindable as a view model. The colour is fixed after construction and
 * only the selection flag changes. Clone builds a new item with the same colour, and its
 * IsSelected starts false.
 */
using Home.Core.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.UI;

namespace Home.Core.Models
{
    public class DeviceColorItem : MvxViewModel, ICloneable<DeviceColorItem>
    {
        bool _isSelected;
        MvxColor _color = MvxColors.White;

        public DeviceColorItem(MvxColor mvxColor)
        {
            Color = mvxColor;
        }

        public MvxColor Color
        {
            get
            {
                return _color;
            }
            private set
            {
                SetProperty(ref _color, value);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        public DeviceColorItem Clone()
        {
            return new DeviceColorItem(Color);
        }
    }
}
