/*
 * Builds a mock BOB product for MockBleProductManager. CreateMock sets its advertising identity,
 * enables a long fixed list of datapoints, seeds some of them with values and an optional access
 * code, attaches event-storage statistics, and finally calls MockCommands. MockCommands registers
 * datapoint-change handlers that imitate device reactions: counting down cleaning-mode status,
 * toggling the valve, and mirroring sensor operation into detection status. Every handler reads
 * and writes the same mock instance it was registered on.
 */
using System.Threading.Tasks;
using ComLib.DataPoint;

namespace ComLib.Mock
{
    public static class ProductBOBMockFactory
    {
        /// <summary>
        /// Used both as the product's DeviceSeries property and as the seeded DP_DEVICE_SERIES
        /// value, so the two agree.
        /// </summary>
        public const byte DEVICE_SERIES = 253;

        /// <summary>
        /// Uuid is bleName joined to serialNumber with an underscore, e.g.
        /// "BOB_1_BOBSerial_012345671" for the manager's second BOB. deviceNumber feeds the
        /// detection-status argument and the pairing secret; accessCode is written only when
        /// non-empty.
        /// </summary>
        public static IBleProduct CreateMock(string bleName, string serialNumber, int deviceNumber, string accessCode = null)
        {
            var result = new MockBleProduct
            {
                Name = bleName,
                Uuid = bleName + "_" + serialNumber,
                DeviceNumber = deviceNumber,
                DeviceSeries = DEVICE_SERIES,
                DeviceVariant = DeviceVariant.DEVICE_VARIANT_BOB,
                Flags = new AdvertisingFlags(32768)
            };

            // The datapoints enabled here form the set the mock supports. The second argument is 0
            // for all of them except DP_DETECTION_STATUS and DP_INTERVAL_FLUSH_FLUSH_INTERVAL.
            result.EnableDataPoint(DpId.DP_DEVICE_SAP_NUMBER, 0);
            result.EnableDataPoint(DpId.DP_DEVICE_SERIES, 0);
            result.EnableDataPoint(DpId.DP_DEVICE_VARIANT, 0);
            result.EnableDataPoint(DpId.DP_DEVICE_NUMBER, 0);
            result.EnableDataPoint(DpId.DP_DEVICE_PRODUCTION_DATE, 0);
            result.EnableDataPoint(DpId.DP_DEVICE_INITIAL_OPERATION_DATE, 0);
            result.EnableDataPoint(DpId.DP_HW_RS_VERSION, 0);
            result.EnableDataPoint(DpId.DP_FW_RS_VERSION, 0);
            result.EnableDataPoint(DpId.DP_FW_TS_VERSION, 0);
            result.EnableDataPoint(DpId.DP_PCB_SERIAL_NUMBER, 0);
            result.EnableDataPoint(DpId.DP_PCB_PRODUCTION_DATE, 0);
            result.EnableDataPoint(DpId.DP_PCB_SAP_NUMBER, 0);

            result.EnableDataPoint(DpId.DP_DEVICE_INFORMATION, 0);
            result.EnableDataPoint(DpId.DP_MCU_VERSION, 0);
            result.EnableDataPoint(DpId.DP_RTC_TIME, 0);
            result.EnableDataPoint(DpId.DP_RTC_BACKUP, 0);
            result.EnableDataPoint(DpId.DP_BLUETOOTH_ID, 0);
            result.EnableDataPoint(DpId.DP_PAIRING_SECRET, 0);
            result.EnableDataPoint(DpId.DP_ACCESS_CODE, 0);
            result.EnableDataPoint(DpId.DP_ACCESS_REVOCATION, 0);
            result.EnableDataPoint(DpId.DP_POWER_SUPPLY, 0);
            result.EnableDataPoint(DpId.DP_SUPPLY_VOLTAGE, 0);
            result.EnableDataPoint(DpId.DP_BATTERY_LEVEL, 0);
            result.EnableDataPoint(DpId.DP_QUARTZ_DEVIATION, 0);
            result.EnableDataPoint(DpId.DP_WATCHDOG_BITES, 0);
            result.EnableDataPoint(DpId.DP_FATAL_ERROR_COUNT, 0);
            result.EnableDataPoint(DpId.DP_RESTART, 0);
            result.EnableDataPoint(DpId.DP_START_BOOTLOADER, 0);
            result.EnableDataPoint(DpId.DP_RESET, 0);
            result.EnableDataPoint(DpId.DP_FACTORY_RESET, 0);
            result.EnableDataPoint(DpId.DP_VALVE_STATUS, 0);
            // Passes 1 for odd device numbers and 0 for even ones; DP_DETECTION_STATUS is also set
            // to 1 with SetValue further down.
            result.EnableDataPoint(DpId.DP_DETECTION_STATUS, deviceNumber % 2);
            result.EnableDataPoint(DpId.DP_OPERATING_MODE, 0);
            result.EnableDataPoint(DpId.DP_SWITCH_VALVE, 0);
            result.EnableDataPoint(DpId.DP_CLEANING_MODE, 0);
            result.EnableDataPoint(DpId.DP_CLEANING_MODE_TIMEOUT, 0);
            result.EnableDataPoint(DpId.DP_CLEANING_MODE_STATUS, 0);
            result.EnableDataPoint(DpId.DP_INTERVAL_FLUSH, 0);
            result.EnableDataPoint(DpId.DP_INTERVAL_FLUSH_FLUSH_TIME, 0);
            result.EnableDataPoint(DpId.DP_INTERVAL_FLUSH_FLUSH_INTERVAL, 1);
            result.EnableDataPoint(DpId.DP_LEARNING_PROCESS_STATUS, 0);
            result.EnableDataPoint(DpId.DP_DETECTION_RANGE_TYPE, 0);
            result.EnableDataPoint(DpId.DP_DETECTION_RANGE_EUROPE, 0);
            result.EnableDataPoint(DpId.DP_DETECTION_RANGE_USA_UPPER, 0);
            result.EnableDataPoint(DpId.DP_DETECTION_RANGE_USA_LOWER, 0);
            result.EnableDataPoint(DpId.DP_UPPER_SENSOR_OPERATION, 0);
            result.EnableDataPoint(DpId.DP_UPPER_SENSOR_DETECTION_STATUS, 0);
            result.EnableDataPoint(DpId.DP_LOWER_SENSOR_OPERATION, 0);
            result.EnableDataPoint(DpId.DP_LOWER_SENSOR_DETECTION_STATUS, 0);
            result.EnableDataPoint(DpId.DP_SHUT_OFF_SCREW_OPERATION, 0);
            result.EnableDataPoint(DpId.DP_SHUT_OFF_SCREW_STATUS, 0);
            result.EnableDataPoint(DpId.DP_NORMAL_MODE_RUN_ON_TIME, 0);
            result.EnableDataPoint(DpId.DP_SCRUB_MODE_PROFILE, 0);
            result.EnableDataPoint(DpId.DP_SCRUB_MODE_RUN_ON_TIME_STANDARD, 0);
            result.EnableDataPoint(DpId.DP_SCRUB_MODE_RUN_ON_TIME_CUSTOM, 0);
            result.EnableDataPoint(DpId.DP_NORMAL_SCRUB_CYCLE_DELAY_STATIC_MODE, 0);
            result.EnableDataPoint(DpId.DP_NORMAL_SCRUB_CYCLE_DELAY_DYNAMIC_MODE, 0);
            result.EnableDataPoint(DpId.DP_NORMAL_SCRUB_MAX_FLUSHING_TIME, 0);
            result.EnableDataPoint(DpId.DP_METERING_MODE_PROFILE, 0);
            result.EnableDataPoint(DpId.DP_METERING_MODE_FLUSH_TIME_STANDARD, 0);
            result.EnableDataPoint(DpId.DP_METERING_MODE_CYCLE_DELAY_STANDARD, 0);
            result.EnableDataPoint(DpId.DP_METERING_MODE_FLUSH_TIME_CUSTOM, 0);
            result.EnableDataPoint(DpId.DP_METERING_MODE_CYCLE_DELAY_CUSTOM, 0);
            result.EnableDataPoint(DpId.DP_WATER_SAVING_MODE_PROFILE, 0);
            result.EnableDataPoint(DpId.DP_WATER_SAVING_MODE_RUN_ON_TIME, 0);
            result.EnableDataPoint(DpId.DP_WATER_SAVING_MODE_MAX_FLUSH_TIME_STANDARD, 0);
            result.EnableDataPoint(DpId.DP_WATER_SAVING_MODE_CYCLE_DELAY_STANDARD, 0);
            result.EnableDataPoint(DpId.DP_WATER_SAVING_MODE_MAX_FLUSH_TIME_CUSTOM, 0);
            result.EnableDataPoint(DpId.DP_WATER_SAVING_MODE_CYCLE_DELAY_CUSTOM, 0);
            result.EnableDataPoint(DpId.DP_METERING_WATER_SAVING_MAX_DETECTION_TIME, 0);
            result.EnableDataPoint(DpId.DP_SMART_POWER_MODE, 0);
            result.EnableDataPoint(DpId.DP_SMART_POWER_MODE_STATUS, 0);
            result.EnableDataPoint(DpId.DP_SMART_POWER_MODE_IDLE_TIME, 0);
            result.EnableDataPoint(DpId.DP_DEEP_SLEEP_MODE, 0);
            result.EnableDataPoint(DpId.DP_CHECK_DETECTION_RANGE, 0);
            result.EnableDataPoint(DpId.DP_DETECTION_RANGE_CHECK_STATUS, 0);
            result.EnableDataPoint(DpId.DP_IRDA_COMMUNICATION_ENABLE, 0);
            result.EnableDataPoint(DpId.DP_SUPPLY_VOLTAGE_WITHOUT_LOAD, 0);
            result.EnableDataPoint(DpId.DP_SUPPLY_VOLTAGE_WITH_LOAD, 0);
            result.EnableDataPoint(DpId.DP_SUPPLY_VOLTAGE_MEASUREMENT_CALIBRATION, 0);
            result.EnableDataPoint(DpId.DP_UPPER_SENSOR_REFERENCE_WITHOUT_WATER, 0);
            result.EnableDataPoint(DpId.DP_UPPER_SENSOR_REFERENCE_WITH_WATER, 0);
            result.EnableDataPoint(DpId.DP_LOWER_SENSOR_REFERENCE_WITHOUT_WATER, 0);
            result.EnableDataPoint(DpId.DP_LOWER_SENSOR_REFERENCE_WITH_WATER, 0);
            result.EnableDataPoint(DpId.DP_CALIBRATION_UPPER_SENSOR, 0);
            result.EnableDataPoint(DpId.DP_CALIBRATION_LOWER_SENSOR, 0);
            result.EnableDataPoint(DpId.DP_OPERATING_POINT_AMPLIFIER, 0);
            result.EnableDataPoint(DpId.DP_OPERATION_TIME_TOTAL, 0);
            result.EnableDataPoint(DpId.DP_OPERATION_TIME_SINCE_POWER_UP, 0);
            result.EnableDataPoint(DpId.DP_STATISTIC_COUNTER_0, 0);
            result.EnableDataPoint(DpId.DP_STATISTIC_COUNTER_0_TOTAL, 0);
            result.EnableDataPoint(DpId.DP_STATISTIC_COUNTER_1, 0);
            result.EnableDataPoint(DpId.DP_STATISTIC_COUNTER_1_TOTAL, 0);
            result.EnableDataPoint(DpId.DP_START_SELF_TEST, 0);
            result.EnableDataPoint(DpId.DP_SELF_TEST_STATUS, 0);

            // Seeded values follow; the serial number and device series match those used for Uuid
            // and DeviceSeries above.
            result.SetValue(DpId.DP_PCB_SERIAL_NUMBER, serialNumber);
            result.SetValue(DpId.DP_DEVICE_SERIES, DEVICE_SERIES);
            result.SetValue(DpId.DP_DEVICE_VARIANT, DeviceVariant.DEVICE_VARIANT_BOB);
            // DP_DEVICE_NUMBER gets this fixed byte array, not the deviceNumber argument.
            result.SetValue(DpId.DP_DEVICE_NUMBER, new byte[] { 0x34, 0x34, 0x00, 0x00 });
            result.SetValue(DpId.DP_FW_RS_VERSION, "0");
            result.SetValue(DpId.DP_FW_TS_VERSION, 1);
            // DP_PAIRING_SECRET is written again below with a per-device value, which is the later
            // of the two writes.
            result.SetValue(DpId.DP_PAIRING_SECRET, "9999");
            result.SetValue(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE, 4);
            result.SetValue(DpId.DP_BATTERY_LEVEL, 2);
            // Formats "8" followed by deviceNumber three times. Device 3 gives "8333" and device
            // 12 gives "8121212", so the length grows with the digit count.
            result.SetValue(DpId.DP_PAIRING_SECRET, string.Format("8{0}{1}{2}", deviceNumber, deviceNumber, deviceNumber));
            result.SetValue(DpId.DP_DETECTION_STATUS, 1);
            // A null or empty code leaves DP_ACCESS_CODE as EnableDataPoint set it; the manager
            // passes "123456" only for odd indexes.
            if (!string.IsNullOrEmpty(accessCode))
            {
                result.SetValue(DpId.DP_ACCESS_CODE, accessCode);
            }

            result.AddEventStorageStatisticMock(100, 5, 10, 10, 0, 0, 0, 0, 0);

            // Handlers are attached only after all seeded values are in place.
            MockCommands(result);

            return result;
        }

        /// <summary>
        /// Each handler runs when its datapoint changes and responds by writing other datapoints on
        /// the same mock, so a client sees a plausible device response.
        /// </summary>
        private static void MockCommands(MockBleProduct mock)
        {
            // Writes DP_CLEANING_MODE_STATUS 21 times, from 20*250 = 5000 down to 0 in steps of
            // 250, waiting 250 ms after each write. The value therefore tracks the remaining
            // milliseconds, and the whole countdown takes about 5.25 s.
            mock.RegisterForDatapointChange(DpId.DP_CLEANING_MODE, async p =>
            {
                for (var i = 0; i <= 20; i++)
                {
                    mock.SetValue(DpId.DP_CLEANING_MODE_STATUS, (20 - i) * 250);
                    await Task.Delay(250);
                }
            });

            // Reports self-test status 2 right away, with no delay.
            mock.RegisterForDatapointChange(DpId.DP_START_SELF_TEST, async p =>
            {
                mock.SetValue(DpId.DP_SELF_TEST_STATUS, 2);
            });

            // Toggles DP_VALVE_STATUS: a current value of 0 becomes 1 and any other value becomes
            // 0, e.g. 1 gives 0 and 5 gives 0.
            mock.RegisterForDatapointChange(DpId.DP_SWITCH_VALVE, async p =>
            {
                uint status;
                mock.GetValue(DpId.DP_VALVE_STATUS, out status);
                mock.SetValue(DpId.DP_VALVE_STATUS, status == 0u ? 1 : 0);
            });

            // Copies the DP_UPPER_SENSOR_OPERATION value into DP_UPPER_SENSOR_DETECTION_STATUS,
            // reading it back through GetValue rather than using p.
            mock.RegisterForDatapointChange(DpId.DP_UPPER_SENSOR_OPERATION, p =>
            {
                int value;
                mock.GetValue(DpId.DP_UPPER_SENSOR_OPERATION, out value);
                mock.SetValue(DpId.DP_UPPER_SENSOR_DETECTION_STATUS, value);
            });

            // Applies the same mirroring to the lower sensor pair.
            mock.RegisterForDatapointChange(DpId.DP_LOWER_SENSOR_OPERATION, p =>
            {
                int value;
                mock.GetValue(DpId.DP_LOWER_SENSOR_OPERATION, out value);
                mock.SetValue(DpId.DP_LOWER_SENSOR_DETECTION_STATUS, value);
            });
        }
    }
}
