/*
 * Keeps an in-memory, observable map of configured devices keyed by GUID, loaded from and written
 * back to the app data service. LoadDeviceInfos must run first, since DeviceInfos stays null until
 * then and every lookup dereferences it. Each add, replace or remove saves the whole map straight
 * back. The demo-mode check reads the shared app state, so its answer follows the current mode.
 */
using System.Collections.Generic;

using Helper.Models;

using Home.Core.Models;
using Home.Core.Services.Interfaces;

namespace Home.Core.Services
{
    public class DeviceInfoCoreService : IDeviceInfoCoreService
    {
        public ObservableDictionary<string, ConfiguredDeviceInfo> DeviceInfos { get; private set; }

        private IAppDataCoreService _appData;
        private IAppStateCoreService _appStateService;
        
        public DeviceInfoCoreService(IAppDataCoreService appData, IAppStateCoreService appStateService)
        {
            _appData = appData;  
            _appStateService = appStateService;
        }

        public void LoadDeviceInfos()
        {
            DeviceInfos = new ObservableDictionary<string, ConfiguredDeviceInfo>(_appData.ConfiguredDeviceInfos);
        }

        public void SaveDeviceInfos()
        {
            // The null-conditional makes a save before loading store null instead of throwing, and
            // the cast expects the wrapper's raw data to be a Dictionary.
            _appData.ConfiguredDeviceInfos = (Dictionary<string, ConfiguredDeviceInfo>)DeviceInfos?.RawData;
        }

        public void AddOrReplaceDeviceInfo(ConfiguredDeviceInfo gebBleDeviceInfo)
        {
            if (gebBleDeviceInfo != null)
            {
                // Keying by GUID means a second info with the same GUID replaces the first rather
                // than adding a duplicate; a null argument is ignored and nothing is saved.
                if (DeviceInfos.ContainsKey(gebBleDeviceInfo.GUID))
                {
                    DeviceInfos[gebBleDeviceInfo.GUID] = gebBleDeviceInfo;
                }
                else
                {
                    DeviceInfos.Add(gebBleDeviceInfo.GUID, gebBleDeviceInfo);
                }

                SaveDeviceInfos();
            }
        }

        /// <summary>
        /// Returns null for an unknown GUID, which is what IsDeviceConfigured tests for.
        /// </summary>
        public ConfiguredDeviceInfo GetDeviceInfo(string deviceGuid)
        {
            ConfiguredDeviceInfo deviceInfo = null;

            if (DeviceInfos.ContainsKey(deviceGuid))
            {
                deviceInfo = DeviceInfos[deviceGuid];
            }

            return deviceInfo;
        }

        public void RemoveDeviceInfo(string deviceGUID)
        {
            if (DeviceInfos.ContainsKey(deviceGUID))
            {
                DeviceInfos.Remove(deviceGUID);
                SaveDeviceInfos();
            }
        }

        public bool IsDeviceConfigured(string deviceGUID)
        {
            bool isDeviceConfigured = (GetDeviceInfo(deviceGUID) != null);
            return isDeviceConfigured;
        }

        public bool ConfiguredDevicesForCurrentAppModeAvailable
        {
            get
            {
                int deviceForCurrentAppModeCount = 0;

                // Counts the devices whose demo flag equals the current app mode; with two demo
                // devices and demo mode off, the count stays 0 and the property is false.
                foreach (KeyValuePair<string, ConfiguredDeviceInfo> deviceInfo in DeviceInfos)
                {
                    if(deviceInfo.Value.IsDemoModeDevice == _appStateService.AppState.IsDemoModeActive)
                    {
                        deviceForCurrentAppModeCount++;
                    }
                }

                return deviceForCurrentAppModeCount > 0;
            }
        }

        public int DeviceInfoCount
        {
            get
            {
                return DeviceInfos.Count;
            }
        }
    }
}
