using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Helper.Interfaces;
using Home.Core.Models;
using Home.Core.Services.Interfaces;
using Home.Core.Utils;
using Home.Core.ViewModels;
using Home.Core.ViewModels.DeviceSetup;
using Home.Core.ViewModels.Gam;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using NativeServices.Abstractions.Models;
using Xunit;

namespace Home.Core.Tests
{
    /// <summary>
    /// The rules and error paths the app's features rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public async Task Start_ServerRefusingTheCredentials_FallsBackToTheBundledDataAndMovesOn()
        {
            using (var host = new AppHost(serverPassword: "another"))
            {
                Mvx.Resolve<IMvxAppStart>().Start();
                var splash = host.Last<SplashViewModel>();
                await splash.SyncAndLoadNextScreenCommand.ExecuteAsync();

                Assert.Equal(DateTime.MinValue, Mvx.Resolve<IAppDataCoreService>().GetLastSyncSuccessTimestamp("DeviceApp", DateTime.MinValue));
                Assert.True(Mvx.Resolve<IMvxFileStore>().Exists("EndCustomer/DeviceApp/V1/DeviceData/loca/en.json"));
                Assert.Equal("Cancel", splash.Loca["_key_button_cancel"].Value);
                Assert.NotNull(host.Last<Home.Core.ViewModels.Menu.SelectLanguageViewModel>());
            }
        }

        [Fact]
        public async Task Start_WithoutStoragePermission_ClosesTheSplashWithoutSync()
        {
            using (var host = new AppHost())
            {
                host.Permissions.Status[Permission.Storage] = PermissionStatus.Denied;
                Mvx.Resolve<IMvxAppStart>().Start();
                var splash = host.Last<SplashViewModel>();
                await splash.SyncAndLoadNextScreenCommand.ExecuteAsync();

                Assert.Contains(splash, host.Closed);
                Assert.Single(host.Opened);
                Assert.Equal(0, host.Server.RequestCount);
                Assert.Contains("_key_permission_denied", host.Dialogs.Titles); // after the retry
            }
        }

        [Fact]
        public async Task AddDevice_WithoutBluetoothPermission_OffersTheSettingsInsteadOfScanning()
        {
            using (var host = new AppHost())
            {
                host.Permissions.Status[Permission.Bluetooth] = PermissionStatus.Denied;
                await host.Navigation.Navigate<FirstStartViewModel>();
                await host.Last<FirstStartViewModel>().AddDeviceCommand.ExecuteAsync();

                Assert.Equal(new[] { "_key_permission_denied" }, host.Dialogs.Titles);
                Assert.Equal(1, host.Permissions.SettingsOpened);
                Assert.Null(host.Last<BlurOverlayViewModel>());
            }
        }

        [Fact]
        public async Task Connect_ProductWithAccessCode_AsksForItBeforeTheDashboard()
        {
            using (var host = new AppHost())
            {
                Assert.Null(await host.ConnectToDashboard(productIndex: 2));
                var password = host.Last<ProductPasswordViewModel>();

                password.Password = "654321";
                await password.CheckPasswordAndContinue.ExecuteAsync();
                Assert.Equal("_key_device_password_wrong", password.ErrorMessage.Value);

                password.Password = "123456";
                await password.CheckPasswordAndContinue.ExecuteAsync();
                await host.WaitFor<DashboardViewModel>();
                Assert.Equal("123456".GetHashCode(), password.DeviceInfo.PassHash);
            }
        }

        [Theory]
        [InlineData(1u, 79u, true)]   // same RS, older TS
        [InlineData(0u, 99u, true)]   // older RS outranks a newer TS
        [InlineData(1u, 80u, false)]  // same version
        [InlineData(2u, 72u, false)]  // newer RS
        [InlineData(0u, 71u, false)]  // GAM below TS 72 is never offered an update
        public void FirmwareUpdate_IsOfferedOnlyForANewerFileAndNotBelowTs72(uint deviceRs, uint deviceTs, bool expected)
        {
            using (var host = new AppHost())
            {
                using (var file = Mvx.Resolve<IMvxFileStore>().OpenWrite("EndCustomer/GAM/gam/DeviceData/firmware/gam_1_80.bin"))
                    file.WriteByte(0);
                Assert.Equal(expected, Mvx.Resolve<IFirmwareUpdateService>().IsUpdateAvailableForDevice(WeltaviaDeviceSeries.GAM, deviceRs, deviceTs));
            }
        }

        [Fact]
        public void FirmwareUpdate_LatestFileIsTheHighestVersionNumber()
        {
            using (var host = new AppHost())
            {
                var store = Mvx.Resolve<IMvxFileStore>();
                foreach (var name in new[] { "gam_9_80.bin", "gam_10_72.bin" })
                    using (var file = store.OpenWrite("EndCustomer/GAM/gam/DeviceData/firmware/" + name))
                        file.WriteByte(0);
                Assert.Equal("10", Mvx.Resolve<IFirmwareUpdateService>().GetLatestFWFile(WeltaviaDeviceSeries.GAM).RsVersion);
                Assert.True(Mvx.Resolve<IFirmwareUpdateService>().IsUpdateAvailableForDevice(WeltaviaDeviceSeries.GAM, 9u, 80u));
            }
        }

        [Fact]
        public async Task Sync_ServerUnreachableAfterAnEarlierUnpack_StillReportsTheBundledData()
        {
            using (var host = new AppHost(serverPassword: "another"))
            {
                var sync = Mvx.Resolve<IAppDataSyncCoreService>();
                Assert.True(await sync.SyncAppDataWithServer(WeltaviaDeviceSeries.App, System.Threading.CancellationToken.None));
                // The next launch: the bundle is already unpacked and no sync ever succeeded.
                Assert.True(await sync.SyncAppDataWithServer(WeltaviaDeviceSeries.App, System.Threading.CancellationToken.None));
            }
        }

        [Fact]
        public async Task Connect_WithoutAProduct_ShowsDeviceNotFound()
        {
            using (var host = new AppHost())
            {
                var connect = ConnectToDeviceViewModel.Create();
                connect.Prepare(new ConnectToDeviceViewModel.Param { Product = null, DeviceInfo = new ConfiguredDeviceInfo("gone", null, 0xFC, 1, "Gone", false) });
                connect.ViewAppearing();
                await connect.ConnectToDeviceCommand.ExecuteAsync();

                Assert.IsType<Home.Core.ViewModels.Error.DeviceNotFoundViewModel>(host.Opened.Last());
            }
        }

        [Fact]
        public async Task Unzip_KeepsEntriesInsideTheTargetFolder()
        {
            using (var host = new AppHost())
            {
                var store = Mvx.Resolve<IMvxFileStore>();
                WriteZip(store, "data/pack.zip", "img/a.txt", "../escaped.txt", "/rooted.txt");
                Assert.True(await Mvx.Resolve<IUnzipHelper>().UnzipFile(store.NativePath("data/pack.zip")));
                Assert.True(store.Exists("data/img/a.txt"));
                Assert.False(store.Exists("escaped.txt"));
                Assert.False(File.Exists("/rooted.txt"));

                WriteZip(store, "data/evil.zip", "../only.txt");
                Assert.False(await Mvx.Resolve<IUnzipHelper>().UnzipFile(store.NativePath("data/evil.zip")));
            }
        }

        [Fact]
        public async Task Sync_DownloadedZipCorrupt_KeepsTheOldData()
        {
            using (var host = new AppHost())
            {
                var store = Mvx.Resolve<IMvxFileStore>();
                store.EnsureFolderExists("EndCustomer/DeviceApp/V1");
                File.WriteAllText(store.NativePath("EndCustomer/DeviceApp/V1/old.txt"), "old");
                var sync = new Helper.Implementations.SyncHelper(new CorruptZipDownload(), Mvx.Resolve<IRestApiHelper>(), store, Mvx.Resolve<IUnzipHelper>());
                Assert.True(await sync.Init(AppConfig.AzureBaseUrl, AppConfig.UserName, AppConfig.Password));

                Assert.Equal(DateTime.MinValue, await sync.SyncBackendData("DeviceApp", null, System.Threading.CancellationToken.None, "EndCustomer/DeviceApp"));
                Assert.True(store.TryReadTextFile("EndCustomer/DeviceApp/V1/old.txt", out var text) && text == "old");
            }
        }

        private class CorruptZipDownload : Helper.Interfaces.IDownloadHelper
        {
            public Task<TResponse> FetchFileAsync<TResponse>(string urlToDownload, string filePathToDownloadTo, IProgress<Helper.Interfaces.DownloadHelper.ProgressDownloadBytes> progessReporter,
                System.Threading.CancellationToken cancelationToken, System.Collections.Generic.Dictionary<string, string> headers = null) where TResponse : Helper.Interfaces.DownloadHelper.FileResponse, new()
            {
                File.WriteAllBytes(filePathToDownloadTo, Encoding.ASCII.GetBytes("PK\u0003\u0004 not a zip"));
                return Task.FromResult(new TResponse());
            }
        }

        private static void WriteZip(IMvxFileStore store, string path, params string[] entries)
        {
            using (var stream = store.OpenWrite(path))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                foreach (var entry in entries)
                    using (var writer = new StreamWriter(zip.CreateEntry(entry).Open(), Encoding.UTF8))
                        writer.Write(entry);
        }
    }
}
