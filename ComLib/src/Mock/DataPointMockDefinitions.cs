/*
 * Builds a fixed table of data point definitions as a list of DataPointDefinitionMock objects. It
 * takes no input and keeps no state between calls. Get is the only member: each call creates a new
 * list and a new object for each of its 254 rows, so a caller can change what it gets back without
 * affecting any other caller. Each row is one constructor call with a DpId, six integer arguments,
 * a string and a DpBehavior. Most ids appear once; the few that appear twice are told apart by the
 * second argument, 0 on the first row and 1 on the second.
 */
using System.Collections.Generic;
using ComLib.DataPoint;

namespace ComLib.Mock
{
    /// <summary>
    /// Static holder with no fields, so nothing is cached and there is no order of calls to keep.
    /// </summary>
    public static class DataPointMockDefinitions
    {
        /// <summary>
        /// Always returns a non-null list with the same 254 rows in the same order, because every
        /// row is a literal added one after another. Adding, removing or reordering a line here
        /// changes the count and the positions in the returned list.
        /// </summary>
        public static List<DataPointDefinitionMock> Get()
        {
            // Created on each call rather than kept in a static field, so edits a caller makes to
            // the list or its entries are not seen by later calls.
            var result = new List<DataPointDefinitionMock>();
			// Each argument list has the same shape: the DpId, then six integers, then a string,
			// then the behavior. The later comments name the integers by position, first to sixth
			// after the id. Here the first integer is 0, and the fourth to sixth are 0, 255 and 0.
			result.Add(new DataPointDefinitionMock(DpId.DP_DEVICE_SERIES, 0, 1, 9, 0, 255, 0, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_DEVICE_VARIANT, 0, 1, 9, 0, 255, 0, "", DpBehavior.Info));
			// Uses the same third integer, 9, as the rows above, but with a much larger fifth
			// integer, 9999999. This row is Protected, like the PCB and serial rows that follow
			// it.
			result.Add(new DataPointDefinitionMock(DpId.DP_DEVICE_NUMBER, 0, 1, 9, 0, 9999999, 0, "", DpBehavior.Protected));
			// Every row with 13 in the third integer place has a DpBehavior of Protected, Status
			// or Nvm. All but the DP_RTC_BACKUP row have zeros in the fourth to sixth places.
			result.Add(new DataPointDefinitionMock(DpId.DP_DEVICE_PRODUCTION_DATE, 0, 1, 13, 0, 0, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_DEVICE_SAP_NUMBER, 0, 1, 8, 0, 12, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_PCB_SERIAL_NUMBER, 0, 1, 8, 0, 20, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_PCB_PRODUCTION_DATE, 0, 1, 13, 0, 0, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_PCB_SAP_NUMBER, 0, 1, 8, 0, 12, 0, "", DpBehavior.Protected));
			// Has the same integers as the DP_HW_RS_VERSION row below, 8, 2, 2 and 0, but its
			// behavior is Info rather than Protected. Changing one of these rows does not change
			// the other.
			result.Add(new DataPointDefinitionMock(DpId.DP_FW_RS_VERSION, 0, 1, 8, 2, 2, 0, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_FW_TS_VERSION, 0, 1, 9, 0, 65535, 0, "", DpBehavior.Info));
			// This is one of only two rows whose string argument is not empty; the other is the
			// DP_PAIRING_SECRET row two lines down.
			result.Add(new DataPointDefinitionMock(DpId.DP_HW_RS_VERSION, 0, 1, 8, 2, 2, 0, "--", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_BLUETOOTH_ID, 0, 1, 9, 0, 16777215, 0, "", DpBehavior.Protected));
			// Protected like the identity rows above. It is the second row whose string argument
			// is not empty.
			result.Add(new DataPointDefinitionMock(DpId.DP_PAIRING_SECRET, 0, 1, 8, 0, 4, 0, "8645", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_ACCESS_CODE, 0, 1, 8, 0, 6, 0, "", DpBehavior.Nvm));
			// Has 9 in the third integer place with 0 in both the fourth and fifth places. The
			// same pattern appears on DP_WATCHDOG_BITES, DP_FATAL_ERROR_COUNT and several
			// DP_UNUSED rows, which sets them apart from the 9 rows that have a positive fifth
			// integer.
			result.Add(new DataPointDefinitionMock(DpId.DP_ACCESS_REVOCATION, 0, 1, 9, 0, 0, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_RTC_TIME, 0, 1, 13, 0, 0, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_NAME, 0, 1, 8, 0, 32, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_POWER_SUPPLY, 0, 1, 10, 0, 1, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_BATTERY_LEVEL, 0, 1, 7, 0, 100, 0, "", DpBehavior.Status));
			// This row and the next share DP_SUPPLY_VOLTAGE and differ only in the first integer,
			// 0 against 1, and the fifth, 50000 against 5000. Code that looks up rows by id alone
			// will find two matches here.
			result.Add(new DataPointDefinitionMock(DpId.DP_SUPPLY_VOLTAGE, 0, 1, 9, 0, 50000, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_SUPPLY_VOLTAGE, 1, 1, 9, 0, 5000, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_FAN, 0, 1, 7, 0, 100, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_SET_FAN, 0, 1, 7, 0, 100, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_CURRENT, 0, 1, 9, 0, 10000, 0, "", DpBehavior.Status));
			// The third integer 12 appears only here and on DP_ORIENTATION_LIGHT_MODE. Both rows
			// use 0, 2 and 2 in the next places and are Nvm.
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_MODE, 0, 1, 12, 0, 2, 2, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_SENSOR_DEPENDENT, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_AMBIENT_DEPENDENT, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_FAN_OVERRIDE, 0, 1, 11, 0, 1, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_POWER, 0, 1, 10, 0, 4, 2, "", DpBehavior.Nvm));
			// Every row whose id ends in _STEPS has 5 as its second integer, where nearly all
			// other rows have 1. Its neighbour DP_ODOUR_EXTRACTION_POWER has 0 and 4 in the fourth
			// and fifth places, which span five integers, the same count as this row's second
			// integer.
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_POWER_STEPS, 0, 5, 7, 0, 100, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME, 0, 1, 10, 0, 4, 2, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_SENSOR_DIST, 0, 1, 10, 0, 4, 2, "", DpBehavior.Nvm));
			// Same layout as the other _STEPS rows: 5 in the second place, with a fifth integer of
			// 10000. The orientation-light row with the same suffix has the same numbers.
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_SENSOR_DIST_STEPS, 0, 5, 9, 0, 10000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_SENSOR_SENS, 0, 1, 10, 0, 4, 2, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_SENSOR_SENS_STEPS, 0, 5, 9, 0, 2000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_SENSOR_MOVE, 0, 1, 11, 0, 1, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_AMBIENT_SENS, 0, 1, 10, 0, 4, 2, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_AMBIENT_SENS_STEPS, 0, 5, 9, 0, 4000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_AMBIENT_DARK, 0, 1, 11, 0, 1, 0, "", DpBehavior.Status));
			// Has 3 in the third integer place with zeros after it, as on
			// DP_ODOUR_EXTRACTION_FILTER_UPTIME and the status and operation-time rows further
			// down.
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_FILTER_OPERATING, 0, 1, 3, 0, 0, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE, 0, 1, 10, 0, 4, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_FILTER_INSTALLATION, 0, 1, 13, 0, 0, 0, "", DpBehavior.Nvm));
			// The fourth and fifth integers are both 0 but the sixth is large. The same pattern
			// appears on DP_ODOUR_EXTRACTION_FILTER_LIFETIME_OP with 648000. Code that treats the
			// sixth integer as lying between the fourth and fifth would not hold for these rows.
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_FILTER_LIFETIME, 0, 1, 3, 0, 0, 31536000, "", DpBehavior.Nvm));
			// Every row with 7 in the third integer place has 0 and 100 in the fourth and fifth
			// places. That includes the fan, LED, battery, power-step and intensity-step rows.
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_LED, 0, 1, 7, 0, 100, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_SET_LED, 0, 1, 7, 0, 100, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_MODE, 0, 1, 12, 0, 2, 2, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_SENSOR_DEPENDENT, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			// Identical to DP_ODOUR_EXTRACTION_AMBIENT_DEPENDENT except that the sixth integer is
			// 1 here and 0 there.
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_AMBIENT_DEPENDENT, 0, 1, 11, 0, 1, 1, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_LED_OVERRIDE, 0, 1, 11, 0, 1, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_INTENSITY, 0, 1, 10, 0, 4, 2, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_INTENSITY_STEPS, 0, 5, 7, 0, 100, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_FOLLOW_UP_TIME, 0, 1, 10, 0, 4, 2, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_SENSOR_DIST, 0, 1, 10, 0, 4, 2, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_SENSOR_DIST_STEPS, 0, 5, 9, 0, 10000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_SENSOR_SENS, 0, 1, 10, 0, 4, 2, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_SENSOR_SENS_STEPS, 0, 5, 9, 0, 2000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_SENSOR_MOVE, 0, 1, 11, 0, 1, 0, "", DpBehavior.Status));
			// The sixth integer is 1 here, while the matching odour-extraction row
			// DP_ODOUR_EXTRACTION_AMBIENT_SENS has 2. The two light and extraction groups are
			// otherwise built from the same numbers.
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_AMBIENT_SENS, 0, 1, 10, 0, 4, 1, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_AMBIENT_SENS_STEPS, 0, 5, 9, 0, 4000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_AMBIENT_DARK, 0, 1, 11, 0, 1, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_AMBIENT_LIGHT_STATUS, 0, 1, 9, 0, 4000, 0, "", DpBehavior.Status));
			// Second of the ids that appear twice. The first integer, 0 or 1, tells the rows
			// apart, and the fifth integer differs, 4000 against 255.
			result.Add(new DataPointDefinitionMock(DpId.DP_SENSOR_DISTANCE_STATUS, 0, 1, 9, 0, 4000, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_SENSOR_DISTANCE_STATUS, 1, 1, 9, 0, 255, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_SENSOR_AMPLITUDE_STATUS, 0, 1, 9, 0, 200, 0, "", DpBehavior.Status));
			// Every row with 0 in the third integer place has zeros in the fourth to sixth places
			// and a behavior of Command or CommandLocked. Those rows are DP_RESET,
			// DP_FACTORY_RESET, the filter change, bootloader, self-test, restart, valve switch,
			// deep sleep, DP_UNUSED_7 and the first DP_FLUSH row.
			result.Add(new DataPointDefinitionMock(DpId.DP_RESET, 0, 1, 0, 0, 0, 0, "", DpBehavior.Command));
			// CommandLocked is used only here and on DP_TESTMODE. Every other command row uses
			// Command.
			result.Add(new DataPointDefinitionMock(DpId.DP_FACTORY_RESET, 0, 1, 0, 0, 0, 0, "", DpBehavior.CommandLocked));
			result.Add(new DataPointDefinitionMock(DpId.DP_TESTMODE, 0, 1, 10, 0, 6, 0, "", DpBehavior.CommandLocked));
			// This row and the orientation-light row on the next line are the only _STEPS rows
			// with 3 in the third integer place and a non-zero fourth, 10. They are placed apart
			// from their DP_*_FOLLOW_UP_TIME companions higher up.
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME_STEPS, 0, 5, 3, 10, 1000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ORIENTATION_LIGHT_FOLLOW_UP_TIME_STEPS, 0, 5, 3, 10, 1000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_FILTER_UPTIME, 0, 1, 3, 0, 0, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_1, 0, 1, 10, 0, 1, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_MCU_VERSION, 0, 1, 8, 3, 25, 0, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_DEVICE_INITIAL_OPERATION_DATE, 0, 1, 13, 0, 0, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_FILTER_CHANGE, 0, 1, 0, 0, 0, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_DOOR_STATUS, 0, 1, 10, 0, 2, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_QUARTZ_DEVIATION, 0, 1, 15, 0, 0, 0, "", DpBehavior.Status));
			// Has 2 in the second integer place, while DP_DOPPLER_RADAR_FREQUENCY_MIN_MAX two
			// lines down has 4. Both use the range 0 to 25000.
			result.Add(new DataPointDefinitionMock(DpId.DP_DOPPLER_RADAR_FREQUENCY, 0, 2, 9, 0, 25000, 0, "", DpBehavior.Status));
			// The third integer 15 appears only here, on DP_QUARTZ_DEVIATION and on
			// DP_TEST_SIGNED. This row's second integer is 2, against 1 on DP_QUARTZ_DEVIATION.
			result.Add(new DataPointDefinitionMock(DpId.DP_QUARTZ_DEVIATION_MIN_MAX, 0, 2, 15, 0, 0, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_DOPPLER_RADAR_FREQUENCY_MIN_MAX, 0, 4, 9, 0, 25000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_DOOR_IGNORE, 0, 1, 11, 0, 2, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_DOPPLER_RADAR_CW, 0, 1, 10, 0, 2, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_DOPPLER_RADAR_CUTOFF, 0, 1, 10, 0, 2, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_FILTER_LIFETIME_OP, 0, 1, 3, 0, 0, 648000, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_MAN_TIMEOUT, 0, 1, 10, 0, 4, 2, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_MAN_TIMEOUT_STEPS, 0, 5, 3, 0, 86400, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_START_BOOTLOADER, 0, 1, 0, 0, 0, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_WATCHDOG_BITES, 0, 1, 9, 0, 0, 0, "", DpBehavior.Nvm));
			// The third integer 1 appears on this row, the three error-status rows and the two
			// DP_TEST_BINARY rows. Only this row and DP_TEST_BINARY have 2 in both the fourth and
			// fifth places.
			result.Add(new DataPointDefinitionMock(DpId.DP_I2C_READ, 0, 1, 1, 2, 2, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_I2C_TEST_RESULT, 0, 1, 9, 0, 0, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_FATAL_ERROR_COUNT, 0, 1, 9, 0, 0, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_ERROR_STATUS, 0, 1, 1, 0, 0, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_GAM_CUSTOM_BLE_SERVICE, 0, 1, 10, 0, 2, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_CURRENT_MIN_STEPS, 0, 5, 9, 0, 1000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_CURRENT_MAX_STEPS, 0, 5, 9, 0, 1000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_DEVICE_INFORMATION, 0, 1, 8, 3, 40, 0, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_POWER_SUPPLY_ERROR_STATUS, 0, 1, 1, 0, 0, 0, "", DpBehavior.Status));
			// Among the 9 rows this is one of the few with a non-zero sixth integer, 10, inside
			// its range of 0 to 4000.
			result.Add(new DataPointDefinitionMock(DpId.DP_AMBIENT_LIGHT_HYSTERESIS, 0, 1, 9, 0, 4000, 10, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ODOUR_EXTRACTION_LED, 0, 1, 11, 0, 1, 0, "", DpBehavior.Command));
			// Each DP_STATISTIC_COUNTER_n row is Nvm and is followed by a _TOTAL row that is
			// Protected. All fourteen rows use 9, 0, 999999999 and 0. The fifth integer stays
			// below int.MaxValue.
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_0, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_0_TOTAL, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_1, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_1_TOTAL, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_2, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_2_TOTAL, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_3, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_3_TOTAL, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_4, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_4_TOTAL, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_5, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_5_TOTAL, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_6, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_STATISTIC_COUNTER_6_TOTAL, 0, 1, 9, 0, 999999999, 0, "", DpBehavior.Protected));
			// Uses the same integers, 3, 3, 15 and 7, as DP_AUTOMATIC_FLUSH_TIME further down. The
			// two rows are separate literals.
			result.Add(new DataPointDefinitionMock(DpId.DP_DETECTION_TIME, 0, 1, 3, 3, 15, 7, "", DpBehavior.Nvm));
			// The two DP_DETECTION_STATUS rows differ in the first integer and in the fifth, 2 on
			// the first row against 1 on the second.
			result.Add(new DataPointDefinitionMock(DpId.DP_DETECTION_STATUS, 0, 1, 10, 0, 2, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_DETECTION_STATUS, 1, 1, 10, 0, 1, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_BLOCK_FLUSH, 0, 1, 11, 0, 1, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_BLOCK_FLUSH_STATUS, 0, 1, 3, 0, 0, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_EMPTY_PIPE, 0, 1, 11, 0, 1, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_CLEANING_MODE, 0, 1, 11, 0, 1, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_CLEANING_MODE_TIMEOUT, 0, 1, 4, 1, 16, 10, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_CLEANING_MODE_STATUS, 0, 1, 3, 0, 0, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_PRE_FLUSH, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_POST_FLUSH, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			// Both DP_POWER_ON_FLUSH rows use 11, 0 and 1, but the sixth integer is 1 for first
			// integer 0 and 0 for first integer 1.
			result.Add(new DataPointDefinitionMock(DpId.DP_POWER_ON_FLUSH, 0, 1, 11, 0, 1, 1, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_POWER_ON_FLUSH, 1, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_DYNAMIC_FLUSH, 0, 1, 11, 0, 1, 1, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_DYNAMIC_FLUSH_TIMEOUT, 0, 1, 3, 1, 99, 60, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_FOLLOW_UP_FLUSH, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_FOLLOW_UP_FLUSH_DELAY, 0, 1, 5, 1, 24, 2, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_ATTENDANCE_FLUSH, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_MANUAL_FLUSH, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_AUTOMATIC_FLUSH, 0, 1, 11, 0, 1, 1, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_AUTOMATIC_FLUSH_TIME, 0, 1, 3, 3, 15, 7, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_AUTOMATIC_FLUSH_TIME_MANUAL_SET, 0, 1, 11, 0, 1, 1, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_INTERVAL_FLUSH, 0, 1, 11, 0, 1, 1, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_INTERVAL_FLUSH_FLUSH_TIME, 0, 1, 3, 3, 180, 5, "", DpBehavior.Nvm));
			// Both DP_INTERVAL_FLUSH_FLUSH_INTERVAL rows have the range 1 to 168. The sixth
			// integer is 24 on the first and 168 on the second, so the second row's sixth integer
			// equals its fifth.
			result.Add(new DataPointDefinitionMock(DpId.DP_INTERVAL_FLUSH_FLUSH_INTERVAL, 0, 1, 5, 1, 168, 24, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_INTERVAL_FLUSH_FLUSH_INTERVAL, 1, 1, 5, 1, 168, 168, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_HYBRID_MODE, 0, 1, 10, 0, 2, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_HYBRID_MODE_FLUSH_TIME, 0, 1, 3, 1, 15, 7, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_HYBRID_MODE_DELAY, 0, 1, 4, 5, 720, 60, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_HYBRID_MODE_INTERVAL, 0, 1, 4, 10, 1440, 1440, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_PURGING_FLUSH, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_PURGING_FLUSH_FLUSH_TIME, 0, 1, 3, 3, 30, 12, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_PURGING_FLUSH_INTERVAL, 0, 1, 5, 1, 168, 6, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_COVERED_URINAL, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			// The two DP_FLUSH rows have different third integers, 0 and 10, and different ranges.
			// Code that reads one row per id and applies it to both would treat them the same.
			result.Add(new DataPointDefinitionMock(DpId.DP_FLUSH, 0, 1, 0, 0, 0, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_FLUSH, 1, 1, 10, 0, 1, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_FLUSH_STATUS, 0, 1, 3, 0, 0, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_CHECK_DETECTION_RANGE, 0, 1, 11, 0, 1, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_2, 0, 1, 9, 0, 0, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_3, 0, 1, 9, 0, 0, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_4, 0, 1, 9, 0, 0, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_5, 0, 1, 9, 0, 0, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_OPERATION_TIME_TOTAL, 0, 1, 3, 0, 0, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_OPERATION_TIME_SINCE_POWER_UP, 0, 1, 3, 0, 0, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_MANUAL_FLUSH_EXTERNAL, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_START_SELF_TEST, 0, 1, 0, 0, 0, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_SELF_TEST_STATUS, 0, 1, 10, 0, 3, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_RESTART, 0, 1, 0, 0, 0, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_SUPPLY_VOLTAGE_WITHOUT_LOAD, 0, 1, 9, 0, 65535, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_SUPPLY_VOLTAGE_WITH_LOAD, 0, 1, 9, 0, 65535, 0, "", DpBehavior.Status));
			// These three rows share 9, 0, 65535 and a sixth integer of 16383, and all three are
			// Nvm.
			result.Add(new DataPointDefinitionMock(DpId.DP_SUPPLY_VOLTAGE_MEASUREMENT_CALIBRATION, 0, 1, 9, 0, 65535, 16383, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_CALIBRATION_UPPER_SENSOR, 0, 1, 9, 0, 65535, 16383, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_CALIBRATION_LOWER_SENSOR, 0, 1, 9, 0, 65535, 16383, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_OPERATING_POINT_AMPLIFIER, 0, 1, 9, 0, 65535, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_UPPER_SENSOR_OPERATION, 0, 1, 10, 0, 2, 1, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_UPPER_SENSOR_DETECTION_STATUS, 0, 1, 10, 0, 2, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_LOWER_SENSOR_OPERATION, 0, 1, 10, 0, 2, 1, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_LOWER_SENSOR_DETECTION_STATUS, 0, 1, 10, 0, 2, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_SHUT_OFF_SCREW_OPERATION, 0, 1, 11, 0, 1, 1, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_SHUT_OFF_SCREW_STATUS, 0, 1, 10, 0, 1, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_7, 0, 1, 0, 0, 0, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_LEARNING_PROCESS_STATUS, 0, 1, 10, 0, 2, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_UPPER_SENSOR_REFERENCE_WITHOUT_WATER, 0, 1, 9, 0, 65535, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_UPPER_SENSOR_REFERENCE_WITH_WATER, 0, 1, 9, 0, 65535, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_LOWER_SENSOR_REFERENCE_WITHOUT_WATER, 0, 1, 9, 0, 65535, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_LOWER_SENSOR_REFERENCE_WITH_WATER, 0, 1, 9, 0, 65535, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_SWITCH_VALVE, 0, 1, 0, 0, 0, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_VALVE_STATUS, 0, 1, 10, 0, 1, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_DETECTION_RANGE_CHECK_STATUS, 0, 1, 10, 0, 1, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_8, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_DEEP_SLEEP_MODE, 0, 1, 0, 0, 0, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_9, 0, 1, 11, 0, 1, 0, "", DpBehavior.Command));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_10, 0, 1, 9, 0, 0, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_11, 0, 1, 9, 0, 0, 0, "", DpBehavior.Status));
			// The two DP_OPERATING_MODE rows differ in their fifth integer, 3 against 4. Both are
			// Nvm with 0 in the sixth place.
			result.Add(new DataPointDefinitionMock(DpId.DP_OPERATING_MODE, 0, 1, 10, 0, 3, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_OPERATING_MODE, 1, 1, 10, 0, 4, 0, "", DpBehavior.Nvm));
			// Info rows like this one have zeros in the fourth and fifth places but a non-zero
			// sixth. The same holds for the other _STANDARD and maximum-time Info rows below.
			result.Add(new DataPointDefinitionMock(DpId.DP_NORMAL_SCRUB_MAX_FLUSHING_TIME, 0, 1, 3, 0, 0, 300, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_NORMAL_MODE_RUN_ON_TIME, 0, 1, 2, 0, 180000, 2000, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_NORMAL_SCRUB_CYCLE_DELAY_STATIC_MODE, 0, 1, 2, 200, 10000, 800, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_NORMAL_SCRUB_CYCLE_DELAY_DYNAMIC_MODE, 0, 1, 2, 2500, 10000, 2500, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_SCRUB_MODE_PROFILE, 0, 1, 10, 0, 3, 1, "", DpBehavior.Nvm));
			// The DP_UNUSED rows are added like any other row and count toward the 254. This one
			// and the two after it have a non-zero fourth integer, 300 and 150.
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_13, 0, 1, 3, 300, 600, 300, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_14, 0, 1, 2, 150, 10000, 800, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_15, 0, 1, 2, 150, 10000, 2500, "", DpBehavior.Nvm));
			// The only _STANDARD row with 3 as its second integer, and the only one with 0 in the
			// sixth place.
			result.Add(new DataPointDefinitionMock(DpId.DP_SCRUB_MODE_RUN_ON_TIME_STANDARD, 0, 3, 3, 0, 0, 0, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_SCRUB_MODE_RUN_ON_TIME_CUSTOM, 0, 1, 3, 1, 180, 120, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_METERING_MODE_PROFILE, 0, 1, 10, 0, 1, 0, "", DpBehavior.Nvm));
			// Each metering, water-saving and handwash _STANDARD Info row has the same sixth
			// integer as its _CUSTOM Nvm row. For example, 10 here and 10 on
			// DP_METERING_MODE_FLUSH_TIME_CUSTOM, and 2000 on both cycle-delay rows. Editing one
			// does not update the other.
			result.Add(new DataPointDefinitionMock(DpId.DP_METERING_MODE_FLUSH_TIME_STANDARD, 0, 1, 3, 0, 0, 10, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_METERING_MODE_CYCLE_DELAY_STANDARD, 0, 1, 2, 0, 0, 2000, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_METERING_MODE_FLUSH_TIME_CUSTOM, 0, 1, 3, 3, 180, 10, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_METERING_MODE_CYCLE_DELAY_CUSTOM, 0, 1, 2, 1000, 5000, 2000, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_WATER_SAVING_MODE_PROFILE, 0, 1, 10, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_WATER_SAVING_MODE_RUN_ON_TIME, 0, 1, 2, 0, 10000, 2000, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_WATER_SAVING_MODE_MAX_FLUSH_TIME_STANDARD, 0, 1, 3, 0, 0, 10, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_WATER_SAVING_MODE_CYCLE_DELAY_STANDARD, 0, 1, 2, 0, 0, 2000, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_WATER_SAVING_MODE_MAX_FLUSH_TIME_CUSTOM, 0, 1, 3, 3, 180, 10, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_WATER_SAVING_MODE_CYCLE_DELAY_CUSTOM, 0, 1, 2, 1000, 5000, 2000, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_SMART_POWER_MODE, 0, 1, 11, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_SMART_POWER_MODE_STATUS, 0, 1, 10, 0, 1, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_SMART_POWER_MODE_IDLE_TIME, 0, 1, 5, 6, 48, 24, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_DETECTION_RANGE_TYPE, 0, 1, 10, 0, 1, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_DETECTION_RANGE_EUROPE, 0, 1, 10, 0, 4, 1, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_16, 0, 1, 10, 0, 1, 0, "", DpBehavior.Nvm));
			// Has the same sixth integer, 219, as DP_DETECTION_RANGE_USA_UPPER on the next line,
			// and DP_UNUSED_18 repeats 290 from DP_DETECTION_RANGE_USA_LOWER. In each pair the
			// first row is Info and the second is Nvm.
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_17, 0, 1, 9, 0, 65535, 219, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_DETECTION_RANGE_USA_UPPER, 0, 1, 9, 0, 65535, 219, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_UNUSED_18, 0, 1, 9, 0, 65535, 290, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_DETECTION_RANGE_USA_LOWER, 0, 1, 9, 0, 65535, 290, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_METERING_WATER_SAVING_MAX_DETECTION_TIME, 0, 1, 3, 0, 0, 180, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_IRDA_COMMUNICATION_ENABLE, 0, 1, 11, 0, 1, 1, "", DpBehavior.Nvm));
			// The only row whose fifth integer is int.MaxValue. Its fourth and sixth integers are
			// large positive literals that also fit in an int, and the sixth lies between the
			// fourth and fifth.
			result.Add(new DataPointDefinitionMock(DpId.DP_RTC_BACKUP, 0, 1, 13, 946684800, int.MaxValue, 1556668800, "", DpBehavior.Nvm));
			// The nine calibration rows fall into three groups of three. Each group repeats the
			// same numbers: 9, 1, 15, 0 for LED current, 10, 0, 3, 0 for amplification and 9, 0,
			// 255, 0 for ratio. All nine are Protected.
			result.Add(new DataPointDefinitionMock(DpId.DP_CALIBRATION_POS_65_LED_CURRENT, 0, 1, 9, 1, 15, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_CALIBRATION_POS_65_AMPLIFICATION, 0, 1, 10, 0, 3, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_CALIBRATION_POS_65_RATIO, 0, 1, 9, 0, 255, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_CALIBRATION_POS_55_LED_CURRENT, 0, 1, 9, 1, 15, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_CALIBRATION_POS_55_AMPLIFICATION, 0, 1, 10, 0, 3, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_CALIBRATION_POS_55_RATIO, 0, 1, 9, 0, 255, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_CALIBRATION_POS_08_LED_CURRENT, 0, 1, 9, 1, 15, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_CALIBRATION_POS_08_AMPLIFICATION, 0, 1, 10, 0, 3, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_CALIBRATION_POS_08_RATIO, 0, 1, 9, 0, 255, 0, "", DpBehavior.Protected));
			result.Add(new DataPointDefinitionMock(DpId.DP_VALVE_ERROR_STATUS, 0, 1, 1, 0, 0, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_HANDWASH_MODE_PROFILE, 0, 1, 10, 0, 1, 0, "", DpBehavior.Nvm));
			// Handwash Info rows, like the other _STANDARD rows, leave the fourth and fifth
			// integers at 0 and carry only a sixth. Their matching _CUSTOM rows below give real
			// ranges, such as 5 to 60 for scrub time.
			result.Add(new DataPointDefinitionMock(DpId.DP_HANDWASH_MODE_MAX_FLUSHING_TIME, 0, 1, 3, 0, 0, 180, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_HANDWASH_MODE_WET_TIME_STANDARD, 0, 1, 3, 0, 0, 3, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_HANDWASH_MODE_SCRUB_TIME_STANDARD, 0, 1, 3, 0, 0, 10, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_HANDWASH_MODE_RINSE_TIME_STANDARD, 0, 1, 3, 0, 0, 15, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_HANDWASH_MODE_CYCLE_DELAY_STANDARD, 0, 1, 2, 0, 0, 200, "", DpBehavior.Info));
			result.Add(new DataPointDefinitionMock(DpId.DP_HANDWASH_MODE_WET_TIME_CUSTOM, 0, 1, 3, 1, 10, 3, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_HANDWASH_MODE_SCRUB_TIME_CUSTOM, 0, 1, 3, 5, 60, 10, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_HANDWASH_MODE_RINSE_TIME_CUSTOM, 0, 1, 3, 5, 60, 15, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_HANDWASH_MODE_CYCLE_DELAY_CUSTOM, 0, 1, 2, 200, 5000, 200, "", DpBehavior.Nvm));
			// The test rows use second integers that other rows use rarely or not at all, such as
			// 3 and 4. DP_TEST_1BYTE appears twice with fifth integers 3 and 5.
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_1BYTE, 0, 3, 10, 0, 3, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_1BYTE, 1, 3, 10, 0, 5, 0, "", DpBehavior.Nvm));
			// The third integer 6 appears only on this row, and 14 only on DP_TEST_TS_LOCAL.
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_2BYTE, 0, 4, 6, 0, 1000, 300, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_4BYTE, 0, 5, 3, 0, 5000, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_STRING, 0, 3, 8, 0, 6, 0, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_MINUTES, 0, 1, 4, 0, 5000, 333, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_HOURS, 0, 1, 5, 0, 5000, 444, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_TS_LOCAL, 0, 1, 14, 0, 6, 0, "", DpBehavior.Nvm));
			// The only row with a negative fourth integer, -10. Its sixth integer, 4, lies inside
			// the span of -10 to 10.
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_SIGNED, 0, 1, 15, -10, 10, 4, "", DpBehavior.Nvm));
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_BINARY, 0, 2, 1, 2, 2, 0, "", DpBehavior.Nvm));
			// Has 1 in both the fourth and fifth places, where DP_TEST_BINARY above has 2 in both.
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_BINARY_STATUS, 0, 1, 1, 1, 1, 0, "", DpBehavior.Status));
			result.Add(new DataPointDefinitionMock(DpId.DP_TEST_1BYTE_STATUS, 0, 1, 10, 0, 255, 0, "", DpBehavior.Status));
            // Hands the caller the list built in this call. No reference to it is kept here.
            return result;
        }
    }
}
