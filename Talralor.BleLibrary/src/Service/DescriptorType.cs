/*
 * Maps descriptor kinds to their 16-bit UUID values, 0x2900–0x290E; ICharacteristic.Descriptors
 * uses this type as its key.
 */
namespace Talralor.BleLibrary.Service
{
    /// <summary>
    /// Members are sorted by name, not by value. ClientCharacteristicConfigType has the same value,
    /// 0x2902, as ClientCharacteristicConfiguration, so the two are one dictionary key.
    /// </summary>
    public enum DescriptorType
    {
        CharacteristicAggregateFormat = 0x2905,
        CharacteristicExtendedProperties = 0x2900,
        CharacteristicPresentationFormat = 0x2904,
        CharacteristicUserDescription = 0x2901,
        ClientCharacteristicConfiguration = 0x2902, // CCCD
        EnvironmentalSensingConfiguration = 0x290B,
        EnvironmentalSensingMeasurement = 0x290C,
        EnvironmentalSensingTriggerSetting = 0x290D,
        ExternalReportReference = 0x2907,
        NumberofDigitals = 0x2909,
        ReportReference = 0x2908,
        ServerCharacteristicConfiguration = 0x2903, // SSCS
        TimeTriggerSetting = 0x290E,
        ValidRange = 0x2906,
        ValueTriggerSetting = 0x290A,
        // Spelling of the Nordic back end (031)
        ClientCharacteristicConfigType = ClientCharacteristicConfiguration
    }
}
