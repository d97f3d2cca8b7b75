/*
 * Shows and edits the connected device's fan settings: the odour extraction mode through a
 * three-segment control, the fan follow-up time through a separate list screen, and the ambient
 * light status as a stepped progress. The constructor asks the data points to read the sensor step
 * values, then subscribes to data point changes and turns on device notifications while connected.
 * Cancel unsubscribes and turns the notifications off again. Each AmbientLightStatus change
 * rebuilds the progress, and the follow-up screen writes its choice back through a callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ComLib;
using ComLib.DataPoint;
using Home.Core.Interfaces;
using Home.Core.Models;
using Home.Core.Models.DataPoints;
using Home.Core.Models.Fan;
using Home.Core.Models.SpecialProgress;
using Home.Core.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Logging;
using MvvmCross.Platform.UI;

namespace Home.Core.ViewModels.Gam.Fan
{
    public class FanViewModel : BaseConnectedViewModel
    {
		public FanViewModel ()
		{
            SelectTrailingDurationCommand = new MvxAsyncCommand(selectTrailingDuration);
            readSteps();
            enableNotifications();
		}

        public override void Cancel()
        {
            disableNotifications();
        }

        protected override bool IsPopover => true;

        public IList<IDataPointDefinition> DeviceDataPointDefinitionList => CurrentConnectedDevice?.BleProduct?.DataPointDefinitionList;

        public DeviceDataPoints DataPoints => CurrentConnectedDevice?.DataPoints;

        public SpecialProgress AmbientLightSpecialProgress
        {
            get
            {
                // Without data points there is nothing to draw, so the binding gets null.
                if (DataPoints == null)
                {
                    return null;
                }
                // Builds one interval for each pair of neighbouring step values. For example, [0,
                // 10, 40, 100] gives (0, 0, 10), (1, 10, 40) and (2, 40, 100). With fewer than two
                // values the list stays empty. The object is rebuilt on every read.
                List<Interval> stepsList = new List<Interval>();
                var sensStepValues = DataPoints.OdourExtractionCachedAmbientSensStepValues;
                for(int i = 0; i < sensStepValues.Count - 1; i++)
                {
                    stepsList.Add(new Interval(i, sensStepValues[i], sensStepValues[i+1]));
                }
                return new SpecialProgress(stepsList, DataPoints.AmbientLightStatus);
            }
        }

        /// <summary>
        /// Callback that the follow-up screen calls on each item tap, so the device value changes
        /// at once and not on close.
        /// </summary>
        private void trailingDurationChanged(int newTrailingPeriod)
        {
            if (CurrentConnectedDevice != null && CurrentConnectedDevice.DataPoints != null)
            {
                CurrentConnectedDevice.DataPoints.FanFollowUpTime = newTrailingPeriod;
            }
        }


        public int SelectedSegmentId
        {
            get
            {
                // Maps the mode to a segment: Off is 1, On is 2, and any other mode (Auto) is 0.
                // With no device this reads as Off, so it returns 1.
                switch (CurrentConnectedDevice != null ? CurrentConnectedDevice.DataPoints.OdourExtractionMode : OnOffAuto.Off)
                {
                    case OnOffAuto.Off:
                        return 1;
                    case OnOffAuto.On:
                        return 2;
                    default:
                        return 0;
                }
            }

            set
            {
                if (CurrentConnectedDevice != null)
                {
                    // Any value other than 1 or 2, such as 0 or 5, selects Auto.
                    if (value == 1)
                    {
                        CurrentConnectedDevice.DataPoints.OdourExtractionMode = OnOffAuto.Off;
                    }
                    else if (value == 2)
                    {
                        CurrentConnectedDevice.DataPoints.OdourExtractionMode = OnOffAuto.On;
                    }
                    else
                    {
                        CurrentConnectedDevice.DataPoints.OdourExtractionMode = OnOffAuto.Auto;
                    }
                    // Raised only when a device exists, so without one the control is not told to
                    // refresh.
                    RaisePropertyChanged(() => SelectedSegmentId);
 
                }
                
            }
        }   

        public IMvxAsyncCommand SelectTrailingDurationCommand { get; private set; }

        private async Task selectTrailingDuration()
        {
            // Passes the current follow-up time, or 0 without a device, so the list can preselect
            // it, together with the write-back callback.
            TrailingDurationViewModel.Param param = new TrailingDurationViewModel.Param()
            {
                SelectTrailingDuration = trailingDurationChanged,
                CurrentSelection = (CurrentConnectedDevice != null) ? CurrentConnectedDevice.DataPoints.FanFollowUpTime : 0
            };
            await NavigationService.Navigate<TrailingDurationViewModel.Param>(typeof(TrailingDurationViewModel), param);
        }

        public bool IsGAMVariantManual => WeltaviaDeviceVariant.Manual == WeltaviaDeviceCoreService.ConnectedDeviceVariant;

        public MvxColor ThumbColor => Colors.Red;

        private void readSteps()
        {
            // Asks the device to read the step values that AmbientLightSpecialProgress later takes
            // from the cache.
            DataPoints?.ReadOdourExtractionAmbientSensStepValues();
        }

        private void enableNotifications()
        {
            // Subscribes only while connected. The matching unsubscribe in disableNotifications is
            // a no-op when no handler was added.
            if (IsConnected)
            {
                Log.Debug("Enable Notifications for ambient light ");
                DataPoints.PropertyChanged += DataPointsValueChanged;
                DataPoints?.ToggleAmbientLightNotifications(true);
                DataPoints?.ToggleFanExtractionSensorMoveNotifications(true);
            }
        }

        private void disableNotifications()
        {
            // Runs with or without a connection, and tolerates null data points.
            Log.Debug("Disable Notifications for ambient light ");
            if (DataPoints != null)
            {
                DataPoints.PropertyChanged -= DataPointsValueChanged;
            }
            DataPoints?.ToggleAmbientLightNotifications(false);
            DataPoints?.ToggleFanExtractionSensorMoveNotifications(false);
        }

        private void DataPointsValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only ambient light status changes refresh the progress. Step value changes do not
            // raise it again here.
            if (e.PropertyName.Equals("AmbientLightStatus"))
            {
                RaisePropertyChanged(() => AmbientLightSpecialProgress);
            }
        }
    }
}
