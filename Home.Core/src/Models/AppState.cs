/*
 * Holds two app-wide flags, demo mode and delete mode. Each setter goes through SetProperty, so
 * bindings and any code watching the object are told when a flag actually changes.
 */
using MvvmCross.Core.ViewModels;

namespace Home.Core.Models
{
    public class AppState : MvxNotifyPropertyChanged
    {
        public bool IsDemoModeActive
        {
            get
            {
                return _isDemoModeActive;
            }
            set
            {
                SetProperty(ref _isDemoModeActive, value);
            }
        }

        public bool IsDeleteModeActive
        {
            get
            {
                return _isDeleteModeActive;
            }
            set
            {
                SetProperty(ref _isDeleteModeActive, value);
            }
        }

        bool _isDemoModeActive;
        bool _isDeleteModeActive;
    }
}
