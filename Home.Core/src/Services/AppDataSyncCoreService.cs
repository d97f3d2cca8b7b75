/*
 * Makes the data for one device series available on disk, from the backend when possible and
 * otherwise from a zip bundled in this assembly. SyncAppDataWithServer runs the backend sync and
 * unpacks the bundle only when that sync reports failure. It then reloads the app translations in
 * either case, so they come from whatever files now exist. Whether a sync succeeded is judged from
 * the last-success timestamp kept by IAppDataCoreService.
 */
using Helper;
using Helper.Interfaces;
using Home.Core.Models;
using Home.Core.Utils;
using Home.Core.Services.Interfaces;
using MvvmCross.Plugins.File;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Helper.Extensions;

using static System.Reflection.IntrospectionExtensions;

namespace Home.Core.Services
{
    public class AppDataSyncCoreService : IAppDataSyncCoreService
    {
        ISyncHelper _syncHelper;
        IAppLanguageCoreService _appLanguageCoreService;
        IAppDataCoreService _appDataService;
        IMvxFileStore _fileStore;
        IUnzipHelper _unzipHelper;
        public AppDataSyncCoreService(ISyncHelper syncHelper, IAppLanguageCoreService appLanguageCoreService,
            IAppDataCoreService appDataService, IMvxFileStore fileStore, IUnzipHelper unzipHelper)
        {
            _syncHelper = syncHelper;
            _appLanguageCoreService = appLanguageCoreService;
            _appDataService = appDataService;
            _fileStore = fileStore;
            _unzipHelper = unzipHelper;
        }               

        public async Task<bool> SyncAppDataWithServer(WeltaviaDeviceSeries deviceType, CancellationToken cancellationToken, IProgress<float> progress = null)
        {
            bool syncSuccessfull = await syncDataForDevice(deviceType, progress, cancellationToken);
            bool fallbackSuccessfull = await fallbackIfNecessary(deviceType, syncSuccessfull);

            //update Language regardless where data is from
            _appLanguageCoreService.LoadAppTranslations();

            // True when a backend sync has succeeded at some point or the fallback data is
            // present.
            return syncSuccessfull || fallbackSuccessfull;                  
        }

        async private Task<bool> syncDataForDevice(WeltaviaDeviceSeries deviceSeries, IProgress<float> progress, CancellationToken cancelationToken)
        {
            string lastSyncKey = deviceSeries.ToDeviceSeriesString(true);
            string localFolderName = deviceSeries.GetFolderName();
            // DateTime.MinValue serves both as the fallback for a series that was never synced and
            // as the failure marker checked at the end.
            DateTime lastSuccessDate = _appDataService.GetLastSyncSuccessTimestamp(lastSyncKey, DateTime.MinValue);
            
            if (await _syncHelper.Init(AppConfig.AzureBaseUrl, AppConfig.UserName, AppConfig.Password, false))
            {
                if(lastSyncKey != null)
                {
                    if (await _syncHelper.IsSyncNecessary(lastSyncKey, lastSuccessDate))
                    {
                        if(localFolderName != null)
                        {
                            // The returned time is saved as given. If it is DateTime.MinValue, the
                            // method reports failure and the fallback runs.
                            lastSuccessDate = await _syncHelper.SyncBackendData(lastSyncKey, progress, cancelationToken, localFolderName);
                            _appDataService.SaveLastSyncSuccessTimestamp(lastSyncKey, lastSuccessDate);
                        }
                    }
                }
            }

            // A success from an earlier sync also counts. For example, with a stored timestamp and
            // an unreachable server, Init fails, the old date stays, and true is returned, so no
            // fallback unpacking happens.
            return lastSuccessDate != DateTime.MinValue;
        }

        private async Task<bool> fallbackIfNecessary(WeltaviaDeviceSeries deviceType, bool syncSuccess)
        {
            bool res = false;
            if(!syncSuccess)
            {
               res = await UnzipFallbackData(deviceType);
            }
            return res;
        }

        public async Task<bool> UnzipFallbackData(WeltaviaDeviceSeries deviceType)
        {
            bool res = false;

            string folderName = deviceType.GetFolderName();
            // The bundle is only unpacked when the series folder is absent, so older synced data
            // is never overwritten; with the folder present the existing data counts as available.
            res = folderName != null && _fileStore.FolderExists(folderName);
            // Example: on a first launch with no network and no series folder, res starts as false
            // and the result of unpacking the bundled zip decides the return value.
            if(folderName != null && !_fileStore.FolderExists(folderName))
            {   
                string fallbackZipName = deviceType.GetFallbackZipName();
                if(fallbackZipName !=null)
                {
                    // The bundled resource is looked up in this class's own assembly, which
                    // CurrentAssembly supplies.
                    res = await _unzipHelper.UnzipBundledRessource(CurrentAssembly, fallbackZipName, "");

                    if(!res)
                    {
                        this.Log("Fatal: No Data for App available");
                    }
                }
            }
            return res;
        }

        private Assembly CurrentAssembly
        {
            get { return typeof(AppDataSyncCoreService).GetTypeInfo().Assembly; }
        }
    }
}
