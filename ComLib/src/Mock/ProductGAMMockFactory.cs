using System;
using System.Linq;
using System.Threading.Tasks;
using ComLib.DataPoint;

namespace ComLib.Mock
{
    /// <summary>
    /// Stateless static factory; each public method returns a new, fully wired mock and keeps no
    /// reference to it.
    /// </summary>
    public static class ProductGAMMockFactory
    {
        /// <summary>
        /// Series byte shared by both variants. It is written twice per mock, once to the
        /// DeviceSeries property and once as the DP_DEVICE_SERIES value, so changing it here keeps
        /// the two consistent.
        /// </summary>
        public const byte GAM_SERIES = 0xFC;

        /// <summary>
        /// Create a mock having a featuare set corresponding to a auto varint.
        /// </summary>
        /// <param name="bleName">Name as it shows up in a scan.</param>
        /// <param name="serialNumber">SerialNumber (final part appended to Uuid)</param>
        /// <param name="deviceNumber">DeviceNumber</param>
        /// <param name="accessCode">Optional deviceAccesscode if this shall differ from the default factory code</param>
        /// <returns>Mockobject</returns>
        public static IBleProduct CreateAutoGAMMock(string bleName, string serialNumber, int deviceNumber, string accessCode = null)
        {
            // The Uuid joins name and serial with an underscore, e.g. bleName "GAM" and
            // serialNumber "0001" give "GAM_0001". DeviceVariant 1 here matches the
            // DP_DEVICE_VARIANT value written further down.
            var mock = new MockBleProduct()
            {
                Name = bleName,
                Uuid = bleName + "_" + serialNumber,
                DeviceNumber = deviceNumber,
                DeviceSeries = ProductGAMMockFactory.GAM_SERIES,
                DeviceVariant = 1,
                Flags = new AdvertisingFlags(0x8000)
            };

            //Services und Dp's freischalten
            mock.EnableDataPoint(DpId.DP_RESET, 0x00);
            // Every EnableDataPoint call passes the same 0x00 second argument. In this variant,
            // each data point that later gets a starting value, a change route or the clock writer
            // is enabled in this list first.
            mock.EnableDataPoint(DpId.DP_FACTORY_RESET, 0x00);
            mock.EnableDataPoint(DpId.DP_RTC_TIME, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FAN, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_SET_FAN, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_MODE, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_CURRENT, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_SENSOR_DEPENDENT, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_AMBIENT_DEPENDENT, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FAN_OVERRIDE, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_POWER, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_POWER_STEPS, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME_STEPS, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_SENSOR_DIST, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_SENSOR_DIST_STEPS, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_SENSOR_SENS, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_SENSOR_SENS_STEPS, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_SENSOR_MOVE, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_AMBIENT_SENS, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_AMBIENT_SENS_STEPS, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_AMBIENT_DARK, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_OPERATING, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_INSTALLATION, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_LIFETIME, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_UPTIME, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_CHANGE, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_LED, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_SET_LED, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_MODE, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_SENSOR_DEPENDENT, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_AMBIENT_DEPENDENT, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_LED_OVERRIDE, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_INTENSITY, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_INTENSITY_STEPS, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_FOLLOW_UP_TIME, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_SENSOR_DIST, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_SENSOR_SENS, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_SENSOR_DIST_STEPS, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_SENSOR_SENS_STEPS, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_SENSOR_MOVE, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_AMBIENT_SENS, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_AMBIENT_SENS_STEPS, 0x00);
            mock.EnableDataPoint(DpId.DP_ORIENTATION_LIGHT_AMBIENT_DARK, 0x00);
            mock.EnableDataPoint(DpId.DP_AMBIENT_LIGHT_STATUS, 0x00);
            mock.EnableDataPoint(DpId.DP_SENSOR_DISTANCE_STATUS, 0x00);
            mock.EnableDataPoint(DpId.DP_SENSOR_AMPLITUDE_STATUS, 0x00);
            mock.EnableDataPoint(DpId.DP_TESTMODE, 0x00);
            mock.EnableDataPoint(DpId.DP_DEVICE_SERIES, 0x00);
            mock.EnableDataPoint(DpId.DP_DEVICE_VARIANT, 0x00);
            mock.EnableDataPoint(DpId.DP_DEVICE_NUMBER, 0x00);
            mock.EnableDataPoint(DpId.DP_DEVICE_PRODUCTION_DATE, 0x00);
            mock.EnableDataPoint(DpId.DP_DEVICE_SAP_NUMBER, 0x00);
            mock.EnableDataPoint(DpId.DP_PCB_SERIAL_NUMBER, 0x00);
            mock.EnableDataPoint(DpId.DP_PCB_PRODUCTION_DATE, 0x00);
            mock.EnableDataPoint(DpId.DP_PCB_SAP_NUMBER, 0x00);
            mock.EnableDataPoint(DpId.DP_FW_RS_VERSION, 0x00);
            mock.EnableDataPoint(DpId.DP_FW_TS_VERSION, 0x00);
            mock.EnableDataPoint(DpId.DP_HW_RS_VERSION, 0x00);
            mock.EnableDataPoint(DpId.DP_BLUETOOTH_ID, 0x00);
            mock.EnableDataPoint(DpId.DP_PAIRING_SECRET, 0x00);
            mock.EnableDataPoint(DpId.DP_ACCESS_CODE, 0x00);
            mock.EnableDataPoint(DpId.DP_ACCESS_REVOCATION, 0x00);
            mock.EnableDataPoint(DpId.DP_TEST_STRING, 0x00);
            mock.EnableDataPoint(DpId.DP_TEST_1BYTE, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_ERROR_STATUS, 0x00);
            mock.EnableDataPoint(DpId.DP_POWER_SUPPLY_ERROR_STATUS, 0x00);
        
            //Initialwerte
            mock.SetValue(DpId.DP_PCB_SERIAL_NUMBER, serialNumber);
            // Starting values are written before any route is registered, so FAN and SET_FAN are
            // both set directly to 50 rather than one being derived from the other. Data points
            // not listed here keep whatever value the mock gives them when they are enabled.
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FAN, (byte)50);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_SET_FAN, (byte)50);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_POWER, (byte)2);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME, (byte)1);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_SENSOR_DIST, (byte)2);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_SENSOR_SENS, (byte)2);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_AMBIENT_DEPENDENT, (byte)1);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_MODE, (byte)2);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_LED, (byte)50);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_SET_LED, (byte)50);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_INTENSITY, (byte)2);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_FOLLOW_UP_TIME, (byte)1);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_SENSOR_DIST, (byte)2);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_SENSOR_SENS, (byte)2);
            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_AMBIENT_DEPENDENT, (byte)1);
            mock.SetValue(DpId.DP_DEVICE_SERIES, ProductGAMMockFactory.GAM_SERIES);
            mock.SetValue(DpId.DP_DEVICE_VARIANT, (byte)1);
            // Device number data point is a fixed four-byte array, the ASCII characters '2' and
            // '1' followed by two zero bytes. It does not depend on the deviceNumber parameter,
            // which only feeds the DeviceNumber property and the pairing secret.
            mock.SetValue(DpId.DP_DEVICE_NUMBER, new[] { (byte)'2', (byte)'1', (byte)0, (byte)0 });
            mock.SetValue(DpId.DP_FW_RS_VERSION, "1");
            // Single ASCII byte 'I', whereas the RS firmware version just above is stored as a
            // string.
            mock.SetValue(DpId.DP_FW_TS_VERSION, (byte)'I');
            // Pairing secret is "1" followed by deviceNumber written three times, e.g.
            // deviceNumber 7 gives "1777" and 12 gives "1121212". A negative number keeps its sign
            // in each copy, so -3 gives "1-3-3-3".
            mock.SetValue(DpId.DP_PAIRING_SECRET, string.Format("1{0}{1}{2}", deviceNumber, deviceNumber, deviceNumber));
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE, (byte)4);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_ERROR_STATUS, (byte)1);
            mock.SetValue(DpId.DP_POWER_SUPPLY_ERROR_STATUS, (byte)2);
            mock.SetValue(DpId.DP_AMBIENT_LIGHT_STATUS, (byte)60);
            mock.SetValue(DpId.DP_DEVICE_SAP_NUMBER, "831.497.00.0");
            mock.SetValue(DpId.DP_HW_RS_VERSION, "04");
            // Null or empty accessCode skips this write, leaving DP_ACCESS_CODE at the value it
            // held after being enabled.
            if (!string.IsNullOrEmpty(accessCode))
            {
                mock.SetValue(ComLib.DataPoint.DpId.DP_ACCESS_CODE, accessCode);
            }

            // Routings zwischen den Datenpunkten einrichten
            RouteFilterChangeNotifications(mock);

            // Routes are attached only after all starting values are in place. If this order is
            // changed, the starting SetValue calls could fire handlers and overwrite FAN or LED
            // from partially initialised data points.
            RouteFanNotifications(mock);
            RouteOrientationLightNotifications(mock);
            // Starts the per-mock clock loop. Each call to this factory starts another loop bound
            // to the mock it creates.
            StartRTCTimeUpdater(mock);
            //Product events mocken
            mock.AddEventStorageStatisticMock(100, 25, 10, 10, 10, 10, 10, 10, 10);

            // The concrete MockBleProduct is returned through the IBleProduct interface, so
            // callers that need the mock-only members must cast.
            return mock;
        }


        /// <summary>
        /// Create a mock having a functionality corresponding to a manual varint.
        /// </summary>
        /// <param name="bleName">Name as it shows up in a scan.</param>
        /// <param name="serialNumber">SerialNumber (final part appended to Uuid)</param>
        /// <param name="deviceNumber">DeviceNumber</param>
        /// <param name="accessCode">Optional deviceAccesscode if this shall differ from the default factory code</param>
        /// <returns>Mockobject</returns>
        public static IBleProduct CreateManualGAMMock(string bleName, string serialNumber, int deviceNumber, string accessCode = null)
        {
            // Same construction as the auto variant, but DeviceVariant 0, which matches the
            // DP_DEVICE_VARIANT value written below.
            var mock = new MockBleProduct()
            {
                Name = bleName,
                Uuid = bleName + "_" + serialNumber,
                DeviceNumber = deviceNumber,
                DeviceSeries = ProductGAMMockFactory.GAM_SERIES,
                DeviceVariant = 0,
                Flags = new AdvertisingFlags(0x8000)
            };

            //Services und Dp's freischalten
            mock.EnableDataPoint(DpId.DP_RESET, 0x00);
            // Smaller set than the auto variant: no sensor- or ambient-dependent extraction
            // settings and no orientation-light data points are enabled.
            mock.EnableDataPoint(DpId.DP_FACTORY_RESET, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FAN, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_SET_FAN, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_MODE, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_CURRENT, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_POWER, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_POWER_STEPS, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_OPERATING, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_INSTALLATION, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_LIFETIME, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_UPTIME, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_FILTER_CHANGE, 0x00);
            mock.EnableDataPoint(DpId.DP_AMBIENT_LIGHT_STATUS, 0x00);
            mock.EnableDataPoint(DpId.DP_SENSOR_DISTANCE_STATUS, 0x00);
            mock.EnableDataPoint(DpId.DP_SENSOR_AMPLITUDE_STATUS, 0x00);
            mock.EnableDataPoint(DpId.DP_TESTMODE, 0x00);
            mock.EnableDataPoint(DpId.DP_DEVICE_SERIES, 0x00);
            mock.EnableDataPoint(DpId.DP_DEVICE_VARIANT, 0x00);
            mock.EnableDataPoint(DpId.DP_DEVICE_NUMBER, 0x00);
            mock.EnableDataPoint(DpId.DP_DEVICE_PRODUCTION_DATE, 0x00);
            mock.EnableDataPoint(DpId.DP_DEVICE_SAP_NUMBER, 0x00);
            mock.EnableDataPoint(DpId.DP_PCB_SERIAL_NUMBER, 0x00);
            mock.EnableDataPoint(DpId.DP_PCB_PRODUCTION_DATE, 0x00);
            mock.EnableDataPoint(DpId.DP_PCB_SAP_NUMBER, 0x00);
            mock.EnableDataPoint(DpId.DP_FW_RS_VERSION, 0x00);
            mock.EnableDataPoint(DpId.DP_FW_TS_VERSION, 0x00);
            mock.EnableDataPoint(DpId.DP_HW_RS_VERSION, 0x00);
            mock.EnableDataPoint(DpId.DP_BLUETOOTH_ID, 0x00);
            mock.EnableDataPoint(DpId.DP_PAIRING_SECRET, 0x00);
            mock.EnableDataPoint(DpId.DP_ACCESS_CODE, 0x00);
            mock.EnableDataPoint(DpId.DP_ACCESS_REVOCATION, 0x00);
            mock.EnableDataPoint(DpId.DP_TEST_STRING, 0x00);
            mock.EnableDataPoint(DpId.DP_TEST_1BYTE, 0x00);
            mock.EnableDataPoint(DpId.DP_ODOUR_EXTRACTION_ERROR_STATUS, 0x00);
            mock.EnableDataPoint(DpId.DP_POWER_SUPPLY_ERROR_STATUS, 0x00);

            //Initialwerte
            mock.SetValue(DpId.DP_PCB_SERIAL_NUMBER, serialNumber);
            // Only fan, power and identity values get starting values here. FILTER_USAGE starts at
            // 3, where the auto variant starts at 4.
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FAN, (byte)50);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_SET_FAN, (byte)50);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_POWER, (byte)2);
            mock.SetValue(DpId.DP_DEVICE_SERIES, ProductGAMMockFactory.GAM_SERIES);
            mock.SetValue(DpId.DP_DEVICE_VARIANT, (byte)0);
            // Fixed bytes '4','4',0,0, again independent of the deviceNumber parameter.
            mock.SetValue(DpId.DP_DEVICE_NUMBER, new[] { (byte)'4', (byte)'4', (byte)0, (byte)0 });
            mock.SetValue(DpId.DP_FW_RS_VERSION, "1");
            mock.SetValue(DpId.DP_FW_TS_VERSION, (byte)'I');
            // Same pattern as the auto variant but with a "0" prefix, e.g. deviceNumber 7 gives
            // "0777". The first character therefore differs between the two variants for the same
            // number.
            mock.SetValue(DpId.DP_PAIRING_SECRET, string.Format("0{0}{1}{2}", deviceNumber, deviceNumber, deviceNumber));
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE, (byte)3);
            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_ERROR_STATUS, (byte)1);
            mock.SetValue(DpId.DP_POWER_SUPPLY_ERROR_STATUS, (byte)2);
            mock.SetValue(DpId.DP_DEVICE_SAP_NUMBER, "831.540.00.0");
            mock.SetValue(DpId.DP_HW_RS_VERSION, "04");
            if (!string.IsNullOrEmpty(accessCode))
            {
                mock.SetValue(ComLib.DataPoint.DpId.DP_ACCESS_CODE, accessCode);
            }

            // Routings zwischen den Datenpunkten einrichten
            RouteFilterChangeNotifications(mock);
            // Orientation-light routing is left out because this variant does not enable those
            // data points.
            RouteFanNotifications(mock);
            StartRTCTimeUpdater(mock);
            //Product events mocken
            mock.AddEventStorageStatisticMock(100, 25, 10, 10, 10, 10, 10, 10, 10);
            return mock;
        }

        /// <summary>
        /// Routes the changes of the filter change datapoint to update the filter usage
        /// </summary>
        /// <param name="mock">Mockobject</param>
        private static void RouteFilterChangeNotifications(MockBleProduct mock)
        {
            // Handler ignores the written value, so any write to FILTER_CHANGE resets FILTER_USAGE
            // to 0, e.g. usage 3 becomes 0 after one write.
            mock.RegisterForDatapointChange(DpId.DP_ODOUR_EXTRACTION_FILTER_CHANGE,
                    p =>
                    {
                        mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FILTER_USAGE, (byte)0);
                    });
        }

        /// <summary>
        /// Routes the changes of the fan related datapoints.
        /// </summary>
        /// <param name="mock">Mockobject</param>
        private static void RouteFanNotifications(MockBleProduct mock)
        {
            // Handler copies each new set-point into the actual FAN value only while MODE reads On
            // or Auto. While MODE is Off, the new set-point stays stored in SET_FAN and FAN is
            // left unchanged.
            mock.RegisterForDatapointChange(DpId.DP_ODOUR_EXTRACTION_SET_FAN,
                    p =>
                    {
                        OnOffAuto mode;
                        // MODE is read at the time of the change, so the result depends on the
                        // order in which a client writes MODE and SET_FAN.
                        mock.GetValue(DpId.DP_ODOUR_EXTRACTION_MODE, out mode);
                        if (mode == OnOffAuto.Auto || mode == OnOffAuto.On)
                        {
                            // Cast assumes the changed data point arrives as a DataPointPercent.
                            // Any other runtime type throws InvalidCastException inside the
                            // handler.
                            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FAN,
                                ((DataPointPercent)p).Value);
                        }
                    });
            // Handler makes MODE drive FAN. With SET_FAN at 50 and MODE switched to Off, FAN
            // becomes 0. If SET_FAN is then written as 80, FAN stays 0, and switching MODE back to
            // On or Auto restores FAN to 80 from SET_FAN.
            mock.RegisterForDatapointChange(DpId.DP_ODOUR_EXTRACTION_MODE,
                    p =>
                    {
                        // Any value other than Off takes the else branch, so On and Auto behave
                        // the same here.
                        if (((DataPointOnOffAuto)p).Value == OnOffAuto.Off)
                        {
                            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FAN, (byte)0);
                        }
                        else
                        {
                            byte tmp;
                            // SET_FAN is read back as a byte, the same type used when its starting
                            // value was written.
                            mock.GetValue(DpId.DP_ODOUR_EXTRACTION_SET_FAN, out tmp);
                            mock.SetValue(DpId.DP_ODOUR_EXTRACTION_FAN, tmp);
                        }
                    });
        }

        /// <summary>
        /// Routes the changes of the orientation light related datapoints.
        /// </summary>
        /// <param name="mock">Mockobject</param>
        private static void RouteOrientationLightNotifications(MockBleProduct mock)
        {
            // Same pattern as the fan routing, applied to the orientation light: the requested
            // level in SET_LED reaches LED only while LIGHT_MODE is On or Auto.
            mock.RegisterForDatapointChange(DpId.DP_ORIENTATION_LIGHT_SET_LED,
                    p =>
                    {
                        OnOffAuto mode;
                        // Mode is read at the time of the change. The starting LIGHT_MODE written
                        // in the auto factory is the raw byte 2 and is read back here as
                        // OnOffAuto.
                        mock.GetValue(DpId.DP_ORIENTATION_LIGHT_MODE, out mode);
                        if (mode == OnOffAuto.Auto || mode == OnOffAuto.On)
                        {
                            // Cast assumes a DataPointPercent, as in the fan route; a different
                            // runtime type throws InvalidCastException.
                            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_LED,
                                ((DataPointPercent)p).Value);
                        }
                    });
            // Turning the light mode Off forces LED to 0. Any other mode restores LED from the
            // stored SET_LED, so a level set while Off takes effect once the mode leaves Off.
            mock.RegisterForDatapointChange(DpId.DP_ORIENTATION_LIGHT_MODE,
                    p =>
                    {
                        if (((DataPointOnOffAuto)p).Value == OnOffAuto.Off)
                        {
                            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_LED, (byte)0);
                        }
                        else
                        {
                            byte tmp;
                            // SET_LED is read as a byte, matching the (byte)50 starting value
                            // written for it.
                            mock.GetValue(DpId.DP_ORIENTATION_LIGHT_SET_LED, out tmp);
                            mock.SetValue(DpId.DP_ORIENTATION_LIGHT_LED, tmp);
                        }
                    });
        }

        /// <summary>
        /// RTC Clock time of product.
        /// </summary>
        /// <param name="mock">Mockobject</param>
        private static void StartRTCTimeUpdater(MockBleProduct mock)
        {
            // LongRunning asks the default scheduler for a dedicated thread, which suits a loop
            // that blocks. The token is CancellationToken.None and the returned task is not
            // stored, so the loop keeps running for the life of the process.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // Writes local wall-clock time, not UTC. Each write goes through SetValue, so
                    // any handler registered on DP_RTC_TIME runs about once per second.
                    mock.SetValue(DpId.DP_RTC_TIME, DateTime.Now);
                    // Blocking wait on the loop's own thread. The period is one second plus the
                    // time SetValue takes, so the updates slowly drift rather than landing on
                    // exact second boundaries.
                    Task.Delay(1000).Wait();
                }
            }, System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);         
        }
    }
}
