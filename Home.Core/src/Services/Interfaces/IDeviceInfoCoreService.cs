using Helper.Models;
using Home.Core.Models;

namespace Home.Core.Services.Interfaces
{
    /// <summary>
    /// Keeps the configured device records in an observable dictionary keyed by device GUID, so
    /// bound views see changes.
    /// </summary>
    public interface IDeviceInfoCoreService
    {
        /// <summary>
        /// Gets the device informations.
        /// </summary>
        ObservableDictionary<string, ConfiguredDeviceInfo> DeviceInfos { get; }

        /// <summary>
        /// Loads the device informations.
        /// </summary>
        void LoadDeviceInfos();

        /// <summary>
        /// Saves the device informations.
        /// </summary>
        void SaveDeviceInfos();

        /// <summary>
        /// Adds or replaces a device Information.
        /// </summary>
        /// <param name="gebBleDeviceInfo">Geb ble device info.</param>
        void AddOrReplaceDeviceInfo(ConfiguredDeviceInfo gebBleDeviceInfo);

        /// <summary>
        /// Removes a device information.
        /// </summary>
        /// <param name="deviceGUID">Device GUID.</param>
        void RemoveDeviceInfo(string deviceGUID);

        /// <summary>
        /// Gets a ConfiguredDeviceInfo using a provided identifier.
        /// Cast result object to an appropriate configured device info type.
        /// </summary>
        ConfiguredDeviceInfo GetDeviceInfo(string deviceGUID);

        /// <summary>
        /// Determines whether at least one configured device is available for the current app mode.
        /// </summary>
        /// <value><c>true</c> if there is at least one device for the current app mode available; otherwise, <c>false</c>.</value>
        bool ConfiguredDevicesForCurrentAppModeAvailable { get; }

        /// <summary>
        /// Determines whether ble device with given device id is configured.
        /// </summary>
        /// <returns><c>true</c> if this instance is device configured the specified deviceGUID; otherwise, <c>false</c>.</returns>
        /// <param name="deviceGUID">Device GUID.</param>
        bool IsDeviceConfigured(string deviceGUID);
    }
}
