using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Helper.Extensions;
using Helper.Interfaces;
using Helper.Models.Backend;
using MvvmCross.Plugins.File;

namespace Helper.Implementations
{
    public class SyncHelper : ISyncHelper
    {
        private const string ZIP_NAME = "tmp.zip";
        private const string OLD_DATA_SUFFIX = ".old";

        private bool _initSuccess;
        private string _userName;
        private string _password;

        private IDownloadHelper _downloadHelper;
        private IRestApiHelper _restApiHelper;
        private IMvxFileStore _fileStore;
        private IUnzipHelper _unzipHelper;

        public SyncHelper(IDownloadHelper downloadManager, IRestApiHelper restApiHelper, IMvxFileStore fileStore, IUnzipHelper unzipHelper)
        {
            _downloadHelper = downloadManager;
            _restApiHelper = restApiHelper;
            _fileStore = fileStore;
            _unzipHelper = unzipHelper;
            
            _initSuccess = false;            
        }       

        public async Task<bool> Init(string baseUrl, string userName, string password, bool isPorfessional = false)
        {
            // After one successful init, later calls return true without contacting the server and
            // keep the first credentials. A failed init can be retried.
            if (!_initSuccess)
            {
                // receive WebServiceUrl
                _initSuccess = await _restApiHelper.Init(baseUrl, userName, password, isPorfessional);

                // store user name and password if init was successful
                if (_initSuccess)
                {
                    _userName = userName;
                    _password = password;
                }
            }

            return _initSuccess;
        }

        public async Task<bool> IsSyncNecessary(string deviceType, DateTime lastTimestamp)
        {
            // This defaults to true, so a missing timestamp, no init, or an unreachable server all
            // ask for a sync.
            bool ret = true;

            if (lastTimestamp != DateTime.MinValue && _initSuccess) // only worth checking if initialized and a timestamp exists
            {
                if (await _restApiHelper.IsServerReachable())
                {
                    // The device lookup is only done after the reachability check has passed.
                    var devResult = _restApiHelper.GetDeviceWithId(deviceType);                
                    if (devResult == null)
                    {
                        return true;
                    }

                    var remoteTimestamp = devResult.DeviceDataCreatedDate;

                    // two different DateTime could be the same if one has milliseconds and the other one doesn't
                    // we will compare only the ticks, it is still precise enough for us, since we are only comparing minutes and hours
                    // Datetime.Compare would not return 0 here, while datetime.ticks does
                    ret = remoteTimestamp.Ticks > lastTimestamp.Ticks;
                }
            }

            return ret;
        }
    

        /// <summary>
        /// Download and unzips the backend data files to the files/images storage. If data was downloaded it returns the new timestamp, if not it
        /// returns DateTime.MinValue.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public async Task<DateTime> SyncBackendData(string deviceType, IProgress<float> progress, CancellationToken cancelationToken, string oldDataFolder = null)
        {
            DateTime dtResult = DateTime.MinValue;

            // ping for connectivity and license
            if (await _restApiHelper.IsServerReachable())
            {
                // get the url for the zip file
                DeviceTypeDto devResult = _restApiHelper.GetDeviceWithId(deviceType);
                if (devResult == null)
                {
                    this.Log("Device type not found. Unable to download zip file.", "SyncBackendData");
                    return dtResult;
                }

                // get download url
                var downloadUrl = devResult.DeviceDataUrl;

                this.Log(downloadUrl, "SyncBackendData");

                // download from the zip file
                if (await downloadFile(downloadUrl, _userName, _password, progress, cancelationToken, destinationFileName: ZIP_NAME))
                {
                    // move old data aside if asked; it is deleted only once the new data is unzipped
                    var oldDataBackup = moveOldDataAsideIfAvailable(oldDataFolder);

                    // unzip to documents folder
                    if (await unzip(ZIP_NAME, progress))
                    {
                        // The server's timestamp is returned only when both download and unzip
                        // succeed. Callers treat DateTime.MinValue as "nothing synced".
                        dtResult = devResult.DeviceDataCreatedDate;
                    }
                    else if (oldDataBackup != null)
                    {
                        // drop what the failed unzip wrote and put the old data back
                        deleteOldDataIfAvailable(oldDataFolder);
                        System.IO.Directory.Move(oldDataBackup, _fileStore.NativePath(oldDataFolder));
                    }

                    deleteOldDataIfAvailable(oldDataBackup);
                }
            }
            else
            {
                this.Log("Server was not reachable. Unable to download zip file.", "SyncBackendData");
            }

            return dtResult;
        }

        /// <summary>
        /// Downloads the file with the given url in the appfolder images storage.
        /// </summary>
        /// <param name="url">Url for file download.</param>
        /// <param name="progress">An IProgress interface for reporting progress.</param>
        /// <param name="cancelationToken">CancelationToken to cancel a download process.</param>
        /// <param name="destinationFileName">Name of the file to save (optional).</param>
        /// <returns>Completed task.</returns>
        private async Task<bool> downloadFile(string url, string userName, string password, IProgress<float> progress, CancellationToken cancelationToken, 
            string destinationFileName = null)
        {            
           var imagesFolder =_fileStore.NativePath(destinationFileName);

           // this is a hack to get credentials sent even if they are not asked for
           var authInfo = System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}", userName, password));

            var result = await _downloadHelper.FetchFileAsync<DownloadHelper.FileResponse>(url, imagesFolder, new ProgressConverter(progress), cancelationToken,
                new Dictionary<string, string>() {
                      { "Authorization", "Basic " + Convert.ToBase64String(authInfo) }         
                });

            // A null response counts as failure. Any non-null result is taken as a completed
            // download.
            return result != null;
        }

        private void deleteOldDataIfAvailable(string oldDataFolder)
        {
            // A null folder means the caller wants no deletion. A folder that does not exist is
            // skipped.
            if (oldDataFolder != null)
            {
                var path = _fileStore.NativePath(oldDataFolder);

                if (_fileStore.FolderExists(path))
                {
                    _fileStore.DeleteFolder(path, true);
                }
            }

        }

        private string moveOldDataAsideIfAvailable(string oldDataFolder)
        {
            // As deleteOldDataIfAvailable, but the folder is renamed so it can be put back. Returns
            // its new path, or null when nothing was moved.
            if (oldDataFolder != null)
            {
                var path = _fileStore.NativePath(oldDataFolder);

                if (_fileStore.FolderExists(path))
                {
                    var backupPath = path + OLD_DATA_SUFFIX;
                    deleteOldDataIfAvailable(backupPath);
                    System.IO.Directory.Move(path, backupPath);
                    return backupPath;
                }
            }

            return null;
        }

        /// <summary>
        /// unzips the given file
        /// </summary>
        /// <param name="zipFilename"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        private async Task<bool> unzip(string zipFileName, IProgress<float> progress)
        {
            // unzip
            var zipFile = _fileStore.NativePath(zipFileName);
            // The temporary zip is deleted whatever the unzip result, so the next sync always
            // downloads it again.
            var result = await _unzipHelper.UnzipFile(zipFile);

            // delete tmp zip
            _fileStore.DeleteFile(zipFile);
            if (progress != null)
            {
                // This reports completion even if the unzip failed, so the progress bar always
                // reaches its end.
                progress.Report(1);
            }
            return result;
        }

        /// <summary>
        /// This converts byte counts into a 0 to 1 fraction, so callers get one float scale for
        /// both download and unzip.
        /// </summary>
        private class ProgressConverter : IProgress<DownloadHelper.ProgressDownloadBytes>
        {
            IProgress<float> _floatProgress;

            public ProgressConverter(IProgress<float> floatProgress)
            {
                _floatProgress = floatProgress;
            }

            public void Report(DownloadHelper.ProgressDownloadBytes value)
            {
                // For example, 512 of 2048 bytes received reports 0.25.
                var pg = ((float)value.BytesReceived / (float)value.TotalBytes);

                // The progress target is optional, and a null target simply receives no reports.
                if (_floatProgress != null)
                {
                    _floatProgress.Report(pg);
                }
            }
        }
    }
}
