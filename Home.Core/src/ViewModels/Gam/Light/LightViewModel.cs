/*
 * Controls the orientation light of the connected device: its mode, its afterglow period and a
 * live view of the ambient light level. Building the screen asks the device for the ambient sensor
 * step values and, when connected, subscribes to data point changes and turns on ambient light and
 * sensor move notifications; Cancel undoes that. Each AmbientLightStatus change makes the view
 * read AmbientLightSpecialProgress again, which is rebuilt from the cached step values on every
 * read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Home.Core.Models.DataPoints;
using Home.Core.Models.SpecialProgress;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Logging;
using MvvmCross.Platform.UI;

namespace Home.Core.ViewModels.Gam.Light
{
    public class LightViewModel : BaseConnectedViewModel
    {
        public LightViewModel()
        {
            SelectAfterglowPeriodCommand = new MvxAsyncCommand(selectAfterglowPeriod);

            ReadSteps();
            EnableNotificationsAndObservers();
        }

        /// <summary>
        /// Pairs with EnableNotificationsAndObservers in the constructor, removing the handler and
        /// switching both notification kinds off.
        /// </summary>
        public override void Cancel()
        {
            DisableNotificationsAndObservers();
        }

        protected override bool IsPopover => true;

        public DeviceDataPoints DataPoints => CurrentConnectedDevice?.DataPoints;

        public SpecialProgress AmbientLightSpecialProgress
        {
            get
            {
                // Without a connected device there is no progress to show.
                if (DataPoints == null)
                {
                    return null;
                }
                // Each pair of neighbouring step values forms one interval, so n values give n - 1
                // intervals; e.g. [10, 40, 90] gives (0, 10, 40) and (1, 40, 90), and fewer than
                // two values give an empty list.
                List<Interval> intervals = new List<Interval>();
                List<int> stepValues = DataPoints.OrientationLightCachedAmbientSensStepValues;
                for (int i = 0; i < stepValues.Count - 1; ++i)
                {
                    intervals.Add(new Interval(i, stepValues[i], stepValues[i + 1]));
                }
                return new SpecialProgress(intervals, DataPoints.AmbientLightStatus);
            }
        }

        /// <summary>
        /// Callback handed to AfterglowPeriodViewModel; the chosen period is written to the device,
        /// or dropped when no device or data points are present.
        /// </summary>
        private void afterglowPeriodChanged(int newAfterglowPeriod)
        {
            if (CurrentConnectedDevice != null && CurrentConnectedDevice.DataPoints != null)
            {
                CurrentConnectedDevice.DataPoints.OrientationLightFollowUpTime = newAfterglowPeriod;
            }
        }

        public int SelectedSegmentId
        {
            get
            {
                // Maps the mode to a segment index: On is 1, Auto is 2, and Off or any other value
                // is 0; without a connected device the getter reports On.
                switch (CurrentConnectedDevice != null ? CurrentConnectedDevice.DataPoints.OrientationLightMode : ComLib.DataPoint.OnOffAuto.On)
                {
                    case ComLib.DataPoint.OnOffAuto.On:
                        return 1;
                    case ComLib.DataPoint.OnOffAuto.Auto:
                        return 2;
                    default:
                        return 0;
                }
            }
            set
            {
                if (CurrentConnectedDevice != null)
                {
                    // Any index other than 1 or 2 selects Off, e.g. 0 or 5; with no device the
                    // value is ignored and no change is raised.
                    if (value == 1)
                    {
                        CurrentConnectedDevice.DataPoints.OrientationLightMode = ComLib.DataPoint.OnOffAuto.On;
                    }
                    else if (value == 2)
                    {
                        CurrentConnectedDevice.DataPoints.OrientationLightMode = ComLib.DataPoint.OnOffAuto.Auto;
                    }
                    else
                    {
                        CurrentConnectedDevice.DataPoints.OrientationLightMode = ComLib.DataPoint.OnOffAuto.Off;
                    }
                    RaisePropertyChanged(nameof(SelectedSegmentId));
                }
            }
        }

        public IMvxAsyncCommand SelectAfterglowPeriodCommand { get; private set; }
        async private Task selectAfterglowPeriod()
        {
            // Without a device the screen opens with 0 as the current selection, which marks
            // nothing unless an item has that value.
            AfterglowPeriodViewModel.Param param = new AfterglowPeriodViewModel.Param
                                                       {
                                                           SelectAfterglowPeriod = afterglowPeriodChanged,
                                                           CurrentSelection = CurrentConnectedDevice != null ? CurrentConnectedDevice.DataPoints.OrientationLightFollowUpTime : 0
                                                       };
            await NavigationService.Navigate(typeof(AfterglowPeriodViewModel), param);
        }

        public MvxColor ThumbColor
        {
            get { return Colors.Red; }
        }

        private void ReadSteps()
        {
            DataPoints?.ReadOrientationLightAmbientSensStepValues();
        }

        private void EnableNotificationsAndObservers()
        {
            // When disconnected or without data points, nothing is subscribed or switched on.
            if (IsConnected && DataPoints != null)
            {
                Log.Debug("Enable Notifications for ambient light ");
                DataPoints.PropertyChanged += DataPointsValueChanged;
                DataPoints.ToggleAmbientLightNotifications(true);
                DataPoints.ToggleOrientationLightSensorMoveNotifications(true);
            }
        }

        private void DisableNotificationsAndObservers()
        {
            Log.Debug("Disable Notifications for ambient light ");
            if (DataPoints != null)
            {
                DataPoints.PropertyChanged -= DataPointsValueChanged;
                DataPoints?.ToggleAmbientLightNotifications(false);
                DataPoints?.ToggleOrientationLightSensorMoveNotifications(false);
            }
        }

        private void DataPointsValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only AmbientLightStatus changes matter here; raising AmbientLightSpecialProgress
            // makes bindings read the getter again, which rebuilds the intervals with the new
            // status.
            if (e.PropertyName.Equals(nameof(DataPoints.AmbientLightStatus)))
            {
                RaisePropertyChanged(nameof(AmbientLightSpecialProgress));
            }
        }
    }
}
