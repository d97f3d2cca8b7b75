namespace Talralor.Bluetooth.Connectivity.S132v7
{
    /// <summary>
    /// <para>BLE_APPEARANCE_* is part of the @ref GAP_API.</para>
    /// <para>Description: Values for the GAP Appearance characteristic and the Appearance field of the Advertising packet
    /// (AD Structure). They indicate the external appearance of the device.</para>
    /// <para>Remarks X and Y from the list below uniquely identifies the source of the appearance data for the 16 bit
    /// appearance value 0xXXYY.</para>
    /// <para>Appearance data field using <a href="https://developer.bluetooth.org/gatt/services/Pages/ServicesHome.aspx">BT SIG</a>
    /// organization_id for bits XX and subcategory_id defined by the original standard for bits YY.</para>
    /// </summary>
    public enum BleAppearance
    {
        /// <summary>
        /// Unknown or unspecified appearance.
        /// </summary>
        BLE_APPEARANCE_UNKNOWN = 0,
        /// <summary>
        /// Generic Phone.
        /// </summary>
        BLE_APPEARANCE_GENERIC_PHONE = 64,
        /// <summary>
        /// Generic Computer.
        /// </summary>
        BLE_APPEARANCE_GENERIC_COMPUTER = 0x80,
        /// <summary>
        /// Generic Watch.
        /// </summary>
        BLE_APPEARANCE_GENERIC_WATCH = 0xC0,
        /// <summary>
        /// Watch: Sports Watch.
        /// </summary>
        BLE_APPEARANCE_WATCH_SPORTS_WATCH = 0xC1,
        /// <summary>
        /// Generic Clock.
        /// </summary>
        BLE_APPEARANCE_GENERIC_CLOCK = 256,
        /// <summary>
        /// Generic Display.
        /// </summary>
        BLE_APPEARANCE_GENERIC_DISPLAY = 320,
        /// <summary>
        /// Generic Remote Control.
        /// </summary>
        BLE_APPEARANCE_GENERIC_REMOTE_CONTROL = 384,
        /// <summary>
        /// Generic Eye-glasses.
        /// </summary>
        BLE_APPEARANCE_GENERIC_EYE_GLASSES = 448,
        /// <summary>
        /// Generic Tag.
        /// </summary>
        BLE_APPEARANCE_GENERIC_TAG = 512,
        /// <summary>
        /// Generic Keyring.
        /// </summary>
        BLE_APPEARANCE_GENERIC_KEYRING = 576,
        /// <summary>
        /// Generic Media Player.
        /// </summary>
        BLE_APPEARANCE_GENERIC_MEDIA_PLAYER = 640,
        /// <summary>
        /// Generic Barcode Scanner.
        /// </summary>
        BLE_APPEARANCE_GENERIC_BARCODE_SCANNER = 704,
        /// <summary>
        /// Generic Thermometer.
        /// </summary>
        BLE_APPEARANCE_GENERIC_THERMOMETER = 768,
        /// <summary>
        /// Thermometer: Ear.
        /// </summary>
        BLE_APPEARANCE_THERMOMETER_EAR = 769,
        /// <summary>
        /// Generic Heart rate Sensor.
        /// </summary>
        BLE_APPEARANCE_GENERIC_HEART_RATE_SENSOR = 832,
        /// <summary>
        /// Heart Rate Sensor: Heart Rate Belt.
        /// </summary>
        BLE_APPEARANCE_HEART_RATE_SENSOR_HEART_RATE_BELT = 833,
        /// <summary>
        /// Generic Blood Pressure.
        /// </summary>
        BLE_APPEARANCE_GENERIC_BLOOD_PRESSURE = 896,
        /// <summary>
        /// Blood Pressure: Arm.
        /// </summary>
        BLE_APPEARANCE_BLOOD_PRESSURE_ARM = 897,
        /// <summary>
        /// Blood Pressure: Wrist.
        /// </summary>
        BLE_APPEARANCE_BLOOD_PRESSURE_WRIST = 898,
        /// <summary>
        /// Human Interface Device (HID).
        /// </summary>
        BLE_APPEARANCE_GENERIC_HID = 960,
        /// <summary>
        /// Keyboard (HID subtype).
        /// </summary>
        BLE_APPEARANCE_HID_KEYBOARD = 961,
        /// <summary>
        /// Mouse (HID subtype).
        /// </summary>
        BLE_APPEARANCE_HID_MOUSE = 962,
        /// <summary>
        /// Joystick (HID subtype).
        /// </summary>
        BLE_APPEARANCE_HID_JOYSTICK = 963,
        /// <summary>
        /// Gamepad (HID subtype).
        /// </summary>
        BLE_APPEARANCE_HID_GAMEPAD = 964,
        /// <summary>
        /// Digitizer Tablet (HID subtype).
        /// </summary>
        BLE_APPEARANCE_HID_DIGITIZERSUBTYPE = 965,
        /// <summary>
        /// Card Reader (HID subtype).
        /// </summary>
        BLE_APPEARANCE_HID_CARD_READER = 966,
        /// <summary>
        /// Digital Pen (HID subtype).
        /// </summary>
        BLE_APPEARANCE_HID_DIGITAL_PEN = 967,
        /// <summary>
        /// Barcode Scanner (HID subtype).
        /// </summary>
        BLE_APPEARANCE_HID_BARCODE = 968,
        /// <summary>
        /// Generic Glucose Meter.
        /// </summary>
        BLE_APPEARANCE_GENERIC_GLUCOSE_METER = 1024,
        /// <summary>
        /// Generic Running Walking Sensor.
        /// </summary>
        BLE_APPEARANCE_GENERIC_RUNNING_WALKING_SENSOR = 1088,
        /// <summary>
        /// Running Walking Sensor: In-Shoe.
        /// </summary>
        BLE_APPEARANCE_RUNNING_WALKING_SENSOR_IN_SHOE = 1089,
        /// <summary>
        /// Running Walking Sensor: On-Shoe.
        /// </summary>
        BLE_APPEARANCE_RUNNING_WALKING_SENSOR_ON_SHOE = 1090,
        /// <summary>
        /// Running Walking Sensor: On-Hip.
        /// </summary>
        BLE_APPEARANCE_RUNNING_WALKING_SENSOR_ON_HIP = 1091,
        /// <summary>
        /// Generic Cycling.
        /// </summary>
        BLE_APPEARANCE_GENERIC_CYCLING = 1152,
        /// <summary>
        /// Cycling: Cycling Computer.
        /// </summary>
        BLE_APPEARANCE_CYCLING_CYCLING_COMPUTER = 1153,
        /// <summary>
        /// Cycling: Speed Sensor.
        /// </summary>
        BLE_APPEARANCE_CYCLING_SPEED_SENSOR = 1154,
        /// <summary>
        /// Cycling: Cadence Sensor.
        /// </summary>
        BLE_APPEARANCE_CYCLING_CADENCE_SENSOR = 1155,
        /// <summary>
        /// Cycling: Power Sensor.
        /// </summary>
        BLE_APPEARANCE_CYCLING_POWER_SENSOR = 1156,
        /// <summary>
        /// Cycling: Speed and Cadence Sensor.
        /// </summary>
        BLE_APPEARANCE_CYCLING_SPEED_CADENCE_SENSOR = 1157,
        /// <summary>
        /// Generic Pulse Oximeter.
        /// </summary>
        BLE_APPEARANCE_GENERIC_PULSE_OXIMETER = 3136,
        /// <summary>
        /// Pulse Oximeter: Fingertip.
        /// </summary>
        BLE_APPEARANCE_PULSE_OXIMETER_FINGERTIP = 3137,
        /// <summary>
        /// Pulse Oximeter: Wrist Worn.
        /// </summary>
        BLE_APPEARANCE_PULSE_OXIMETER_WRIST_WORN = 3138,
        /// <summary>
        /// Generic Weight Scale.
        /// </summary>
        BLE_APPEARANCE_GENERIC_WEIGHT_SCALE = 3200,
        /// <summary>
        /// Generic Outdoor Sports Activity.
        /// </summary>
        BLE_APPEARANCE_GENERIC_OUTDOOR_SPORTS_ACT = 5184,
        /// <summary>
        /// Outdoor Sports Activity: Location Display Device.
        /// </summary>
        BLE_APPEARANCE_OUTDOOR_SPORTS_ACT_LOC_DISP = 5185,
        /// <summary>
        /// Outdoor Sports Activity: Location and Navigation Display Device.
        /// </summary>
        BLE_APPEARANCE_OUTDOOR_SPORTS_ACT_LOC_AND_NAV_DISP = 5186,
        /// <summary>
        /// Outdoor Sports Activity: Location Pod.
        /// </summary>
        BLE_APPEARANCE_OUTDOOR_SPORTS_ACT_LOC_POD = 5187,
        /// <summary>
        /// Outdoor Sports Activity: Location and Navigation Pod.
        /// </summary>
        BLE_APPEARANCE_OUTDOOR_SPORTS_ACT_LOC_AND_NAV_POD = 5188,
    }
}
