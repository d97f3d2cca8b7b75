/*
 * Builds simulated Bluetooth products in memory, each preloaded with identity, flush, fan, light
 * and calibration data points and wired to react when some of those points are written. CreateMock
 * sets up properties and values, then registers handlers that, on later writes, count status
 * points down over time, keep the fan and light output consistent with their mode and power
 * settings, and run a background loop that writes the current time once a second. All mocks share
 * one static Random, which the self-test handler uses.
 */
using System;
using ComLib.DataPoint;
using System.Threading.Tasks;
using System.Threading;

namespace ComLib.Mock
{
    public static class ProductNURSMockFactory
    {
        /// <summary>
        /// Written both to the DeviceSeries property and to DP_DEVICE_SERIES, so the two always
        /// agree.
        /// </summary>
        public const byte DEVICE_SERIES = 0xFE;

        /// <summary>
        /// The Uuid joins the name and serial with an underscore, so "X" and "123" give "X_123".
        /// deviceNumber also drives the initial detection status parity and the pairing secret.
        /// accessCode is written only when it is non-empty.
        /// </summary>
        public static IBleProduct CreateMock(string bleName, string serialNumber, int deviceNumber, string accessCode = null)
        {
            var mock = new MockBleProduct
            {
                Name = bleName,
                Uuid = bleName + "_" + serialNumber,
                DeviceNumber = deviceNumber,
                DeviceSeries = DEVICE_SERIES,
                DeviceVariant = 1,
                Flags = new AdvertisingFlags(0)
            };

            mock.EnableDataPoint(DpId.DP_DEVICE_SAP_NUMBER, 0);
            mock.EnableDataPoint(DpId.DP_DEVICE_SERIES, 0);
            mock.EnableDataPoint(DpId.DP_DEVICE_VARIANT, 0);
            mock.EnableDataPoint(DpId.DP_DEVICE_NUMBER, 0);
            mock.EnableDataPoint(DpId.DP_DEVICE_PRODUCTION_DATE, 0);
            mock.EnableDataPoint(DpId.DP_DEVICE_INITIAL_OPERATION_DATE, 0);
            mock.EnableDataPoint(DpId.DP_HW_RS_VERSION, 0);
            mock.EnableDataPoint(DpId.DP_FW_RS_VERSION, 0);
            mock.EnableDataPoint(DpId.DP_FW_TS_VERSION, 0);
            mock.EnableDataPoint(DpId.DP_PCB_SERIAL_NUMBER, 0);
            mock.EnableDataPoint(DpId.DP_PCB_PRODUCTION_DATE, 0);
            mock.EnableDataPoint(DpId.DP_PCB_SAP_NUMBER, 0);
            mock.EnableDataPoint(DpId.DP_DEVICE_INFORMATION, 0);
            mock.EnableDataPoint(DpId.DP_MCU_VERSION, 0);
            mock.EnableDataPoint(DpId.DP_RTC_TIME, 0);
            mock.EnableDataPoint(DpId.DP_RTC_BACKUP, 0);
            mock.EnableDataPoint(DpId.DP_BLUETOOTH_ID, 0);
            mock.EnableDataPoint(DpId.DP_PAIRING_SECRET, 0);
            mock.EnableDataPoint(DpId.DP_ACCESS_CODE, 0);
            mock.EnableDataPoint(DpId.DP_ACCESS_REVOCATION, 0);

            mock.EnableDataPoint(DpId.DP_POWER_SUPPLY, 0);
            mock.EnableDataPoint(DpId.DP_SUPPLY_VOLTAGE, 1);
            mock.EnableDataPoint(DpId.DP_BATTERY_LEVEL, 0);
            mock.EnableDataPoint(DpId.DP_FLUSH_STATUS, 0);
            // Odd device numbers start at 1 and even ones at 0, but the later write of
            // DP_DETECTION_STATUS sets it to 1 for every mock.
            mock.EnableDataPoint(DpId.DP_DETECTION_STATUS, deviceNumber % 2);
            mock.EnableDataPoint(DpId.DP_AUTOMATIC_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_AUTOMATIC_FLUSH_TIME, 0);
            mock.EnableDataPoint(DpId.DP_DETECTION_TIME, 0);
            mock.EnableDataPoint(DpId.DP_AUTOMATIC_FLUSH_TIME_MANUAL_SET, 0);
            mock.EnableDataPoint(DpId.DP_MANUAL_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_MANUAL_FLUSH_EXTERNAL, 0);
            mock.EnableDataPoint(DpId.DP_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_BLOCK_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_BLOCK_FLUSH_STATUS, 0);
            mock.EnableDataPoint(DpId.DP_EMPTY_PIPE, 0);
            mock.EnableDataPoint(DpId.DP_CLEANING_MODE, 0);
            mock.EnableDataPoint(DpId.DP_CLEANING_MODE_TIMEOUT, 0);
            mock.EnableDataPoint(DpId.DP_CLEANING_MODE_STATUS, 0);
            mock.EnableDataPoint(DpId.DP_PRE_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_POST_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_POWER_ON_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_ATTENDANCE_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_COVERED_URINAL, 0);
            mock.EnableDataPoint(DpId.DP_DYNAMIC_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_DYNAMIC_FLUSH_TIMEOUT, 0);
            mock.EnableDataPoint(DpId.DP_FOLLOW_UP_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_FOLLOW_UP_FLUSH_DELAY, 0);
            mock.EnableDataPoint(DpId.DP_INTERVAL_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_INTERVAL_FLUSH_FLUSH_TIME, 0);
            mock.EnableDataPoint(DpId.DP_INTERVAL_FLUSH_FLUSH_INTERVAL, 0);
            mock.EnableDataPoint(DpId.DP_HYBRID_MODE, 0);
            mock.EnableDataPoint(DpId.DP_HYBRID_MODE_FLUSH_TIME, 0);
            mock.EnableDataPoint(DpId.DP_HYBRID_MODE_DELAY, 0);
            mock.EnableDataPoint(DpId.DP_HYBRID_MODE_INTERVAL, 0);
            mock.EnableDataPoint(DpId.DP_PURGING_FLUSH, 0);
            mock.EnableDataPoint(DpId.DP_PURGING_FLUSH_FLUSH_TIME, 0);
            mock.EnableDataPoint(DpId.DP_PURGING_FLUSH_INTERVAL, 0);
            mock.EnableDataPoint(DpId.DP_CHECK_DETECTION_RANGE, 0);
            mock.EnableDataPoint(DpId.DP_SENSOR_DISTANCE_STATUS, 1);
            mock.EnableDataPoint(DpId.DP_CALIBRATION_POS_65_LED_CURRENT, 0);
            mock.EnableDataPoint(DpId.DP_CALIBRATION_POS_65_AMPLIFICATION, 0);
            mock.EnableDataPoint(DpId.DP_CALIBRATION_POS_65_RATIO, 0);
            mock.EnableDataPoint(DpId.DP_CALIBRATION_POS_55_LED_CURRENT, 0);
            mock.EnableDataPoint(DpId.DP_CALIBRATION_POS_55_AMPLIFICATION, 0);
            mock.EnableDataPoint(DpId.DP_CALIBRATION_POS_55_RATIO, 0);
            mock.EnableDataPoint(DpId.DP_CALIBRATION_POS_08_LED_CURRENT, 0);
            mock.EnableDataPoint(DpId.DP_CALIBRATION_POS_08_AMPLIFICATION, 0);
            mock.EnableDataPoint(DpId.DP_CALIBRATION_POS_08_RATIO, 0);
            mock.SetValue(DpId.DP_PCB_SERIAL_NUMBER, serialNumber);

            // Fan
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FAN, 50);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_SET_FAN, 50);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_POWER, 2);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME, 1);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_SENSOR_DIST, 2);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_SENSOR_SENS, 2);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_AMBIENT_DEPENDENT, 1);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_SENSOR_DEPENDENT, 1);

            // Light
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_MODE, 2);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_LED, 50);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_SET_LED, 50);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_INTENSITY, 2);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_FOLLOW_UP_TIME, 1);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_SENSOR_DIST, 2);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_SENSOR_SENS, 2);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_AMBIENT_DEPENDENT, 1);

            mock.SetValue(DpId.DP_DEVICE_SERIES, DEVICE_SERIES);
            mock.SetValue(DpId.DP_DEVICE_VARIANT, 1);
            // A fixed four-byte value, the same for every mock whatever deviceNumber is passed.
            mock.SetValue(DpId.DP_DEVICE_NUMBER, new byte[] { (byte)'4', (byte)'4', 0x00, 0x00 });
            mock.SetValue(DpId.DP_FW_RS_VERSION, "0");
            mock.SetValue(DpId.DP_FW_TS_VERSION, 1);
            // The device number is written three times after a leading 9, so deviceNumber 7 gives
            // "9777".
            mock.SetValue(DpId.DP_PAIRING_SECRET, string.Format("9{0}{1}{2}", deviceNumber, deviceNumber, deviceNumber));

            // Filter consumption
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE, 4);

            // Battery
            mock.SetValue(DpId.DP_BATTERY_LEVEL, 3);

            // Other settings
            mock.SetValue(DpId.DP_DETECTION_RANGE_EUROPE, 1);
            mock.SetValue(DpId.DP_DETECTION_STATUS, 1);

            if (!string.IsNullOrEmpty (accessCode))
            	mock.SetValue(DpId.DP_ACCESS_CODE, accessCode);

            // Handlers and the time loop are attached after all initial values are written, and
            // the returned task is not awaited.
            mock.UnlockAsync(new CancellationToken());
            RouteStatusChanged(mock);
            RouteFanNotifications(mock);
            RouteOrientationLightNotifications(mock);
            StartRTCTimeUpdater (mock);

            mock.AddEventStorageStatisticMock (100, 25, 10, 10, 0, 0, 0, 0, 0);
            return mock;
        }

        /// <summary>
        /// Each handler here simulates a timed operation by writing a falling countdown to a status
        /// point, 250 ms per step. It reaches 0 at the end.
        /// </summary>
        static void RouteStatusChanged(MockBleProduct mock)
        {
            mock.RegisterForDatapointChange(DpId.DP_CLEANING_MODE, async (p) =>
            {
                // 21 steps write 5000, 4750, …, 250, 0 to the cleaning status, taking about 5.25
                // s.
                for (int i = 0; i <= 20; ++i)
                {
                    mock.SetValue(DpId.DP_CLEANING_MODE_STATUS, (20 - i) * 250);
                    await Task.Delay(250);
                }
            });

            mock.RegisterForDatapointChange(DpId.DP_FLUSH, async (p) =>
            {
                // 11 steps write 2500 down to 0, taking about 2.75 s.
                for (int i = 0; i <= 10; ++i)
                {
                    mock.SetValue(DpId.DP_FLUSH_STATUS, (10 - i) * 250);
                    await Task.Delay(250);
                }
            });

            mock.RegisterForDatapointChange(DpId.DP_BLOCK_FLUSH, async (p) =>
            {
                for (int i = 0; i <= 10; ++i)
                {
                    mock.SetValue(DpId.DP_BLOCK_FLUSH_STATUS, (10 - i) * 250);
                    await Task.Delay(250);
                }
            });

            // Emptying the pipe reports progress through DP_FLUSH_STATUS, the same point a normal
            // flush uses.
            mock.RegisterForDatapointChange(DpId.DP_EMPTY_PIPE, async (p) =>
            {
                for (int i = 0; i <= 10; ++i)
                {
                    mock.SetValue(DpId.DP_FLUSH_STATUS, (10 - i) * 250);
                    await Task.Delay(250);
                }
            });

            // Writes 0, then 1, then a random final status, 1.5 s apart. random.Next(100) % 2 + 2
            // gives either 2 or 3.
            mock.RegisterForDatapointChange(DpId.DP_START_SELF_TEST, async (p) => {

                // start async task
                for (int i = 0; i <= 2; ++i)
                {
                    // write self test status
                    if( i == 2 )
                        mock.SetValue(DpId.DP_SELF_TEST_STATUS, random.Next(100) % 2 + 2);
                    else
                        mock.SetValue(DpId.DP_SELF_TEST_STATUS, i);

                    await Task.Delay(1500);
                }
             });


            // Registered with an empty body, so a write to DP_RESET triggers no simulated
            // behaviour.
            mock.RegisterForDatapointChange(DpId.DP_RESET, (p) => 
                {
                });
        }

        /// <summary>
        /// Three handlers link the fan points: SET_FAN is the requested speed, FAN is the reported
        /// output, and MODE decides whether the request reaches the output.
        /// </summary>
        static void RouteFanNotifications(MockBleProduct mock)
        {
            // The handler assumes p is a DataPointPercent. Any other type makes the cast throw
            // InvalidCastException. When the mode is Off, the new request is stored but FAN keeps
            // its current value.
            mock.RegisterForDatapointChange(DpId.DP_ODOUR_EXTRACTION_SET_FAN, (p) => 
                {
                    OnOffAuto mode;
                    mock.GetValue(DpId.DP_ODOUR_EXTRACTION_MODE, out mode);
                    if (mode == OnOffAuto.Auto || mode == OnOffAuto.On)
                    {
                        mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FAN, ((DataPointPercent)p).Value);
                    }
                });

            // Off forces the output to 0. On or Auto restores the output from the stored SET_FAN
            // value, so a request made while the fan was off takes effect here.
            mock.RegisterForDatapointChange(DpId.DP_ODOUR_EXTRACTION_MODE, (p) =>
                {
                    if(((DataPointOnOffAuto)p).Value == OnOffAuto.Off)
                    {
                        mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FAN, 0);
                    }
                    else
                    {
                        byte rpm;
                        mock.GetValue(DpId.DP_ODOUR_EXTRACTION_SET_FAN, out rpm);
                        mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FAN, rpm);
                    }
                });

            mock.RegisterForDatapointChange(DpId.DP_ODOUR_EXTRACTION_POWER, (p) =>
                {
                    // The power level becomes a speed at 25 per step, for example level 3 gives
                    // 75. It is written to both the request and the output, ignoring the current
                    // mode.
                    uint rpm = (uint)(((DataPointEnum)p).Value * 25f);
                    mock.SetValue(DpId.DP_ODOUR_EXTRACTION_SET_FAN, rpm);
                    mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FAN, rpm);
                });
        }

        /// <summary>
        /// The same three-way logic as the fan, applied to the orientation light's SET_LED, LED,
        /// MODE and INTENSITY points.
        /// </summary>
        static void RouteOrientationLightNotifications(MockBleProduct mock)
        {
            mock.RegisterForDatapointChange(DpId.DP_ORIENTATION_LIGHT_SET_LED, (p) =>
                {
                    OnOffAuto mode;
                    mock.GetValue(DpId.DP_ORIENTATION_LIGHT_MODE, out mode);
                    // Only Auto or On lets a new LED request reach the reported LED value.
                    if (mode == OnOffAuto.Auto || mode == OnOffAuto.On)
                    {
                        mock.SetValue(DpId.DP_ORIENTATION_LIGHT_LED, ((DataPointPercent)p).Value);
                    }
                });

            mock.RegisterForDatapointChange(DpId.DP_ORIENTATION_LIGHT_MODE, (p) =>
                {
                    // Off zeroes the LED, and any other mode copies the stored SET_LED value back
                    // to the output.
                    if(((DataPointOnOffAuto)p).Value == OnOffAuto.Off)
                    {
                        mock.SetValue(DpId.DP_ORIENTATION_LIGHT_LED, 0);
                    }
                    else
                    {
                        byte rpm;
                        mock.GetValue(DpId.DP_ORIENTATION_LIGHT_SET_LED, out rpm);
                        mock.SetValue(DpId.DP_ORIENTATION_LIGHT_LED, rpm);
                    }
                });

            mock.RegisterForDatapointChange(DpId.DP_ORIENTATION_LIGHT_INTENSITY, (p) =>
                {
                    // Intensity 4 gives 100. The value is written to both SET_LED and LED,
                    // whatever the mode.
                    uint rpm = (uint)(((DataPointEnum)p).Value * 25f);
                    mock.SetValue(DpId.DP_ORIENTATION_LIGHT_SET_LED, rpm);
                    mock.SetValue(DpId.DP_ORIENTATION_LIGHT_LED, rpm);
                });
        }

        // Updates time have back to the ble mock
        static void StartRTCTimeUpdater(MockBleProduct mock)
        {
            // LongRunning asks for a dedicated thread, since this loop blocks with Wait instead of
            // awaiting. The loop has no exit and gets CancellationToken.None, so it runs for the
            // life of the process.
            Task.Factory.StartNew(() => {
                do {
                    // Writes local time, not UTC, about once a second.
                    mock.SetValue(DpId.DP_RTC_TIME, DateTime.Now);
                    Task.Delay(1000).Wait();
                } while(true);
            },CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Current);
        }

        /// <summary>
        /// One generator shared by every mock this factory creates, used only for the final
        /// self-test status.
        /// </summary>
        static Random random = new Random();
    }
}
