using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ComLib;
using ComLib.Mock;
using Home.Core.Models;
using Home.Core.Models.Messages;
using Home.Core.Services.Interfaces;
using Home.Core.ViewModels;
using Home.Core.ViewModels.Error;
using Home.Core.ViewModels.FirmwareUpdate;
using Home.Core.ViewModels.Menu;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Plugins.Messenger;
using Xunit;

namespace Home.Core.Tests
{
    public class AppTests
    {
        [Fact]
        public async Task SavedDevices_RenameAndDelete_AreKeptThroughTheSettingsStore()
        {
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "homecore-" + Guid.NewGuid().ToString("N"));
            string guid;
            using (var host = new AppHost(folder: folder))
            {
                await host.ConnectToDashboard();
                await host.Navigation.Navigate<ChangeDeviceNameViewModel>();
                var rename = host.Last<ChangeDeviceNameViewModel>();
                guid = rename.DeviceInfo.GUID;
                Assert.Equal("Duofresh_1", rename.TmpName);
                rename.TmpName = "Kitchen";
                rename.SaveCommand.Execute();
                // What the Android head does when the app goes to the background.
                Mvx.Resolve<IDeviceInfoCoreService>().SaveDeviceInfos();
            }
            try
            {
                using (var host = new AppHost(folder: folder))
                {
                    var saved = Mvx.Resolve<IDeviceInfoCoreService>().GetDeviceInfo(guid);
                    Assert.Equal("Kitchen", saved.UserSetName);
                    Assert.Equal(WeltaviaDeviceSeries.GAM, saved.DeviceSeries);

                    // The list's delete button (the view publishes the message), then the delete screen.
                    await host.Navigation.Navigate<FirstStartViewModel>();
                    Mvx.Resolve<IMvxMessenger>().Publish(new DeleteDeviceInfoMessage(this, guid));
                    await host.WaitFor<BlurOverlayViewModel>();
                    var delete = await host.ShowOverlay<DeleteDeviceViewModel>();
                    delete.DeleteCommand.Execute();
                    Assert.False(Mvx.Resolve<IDeviceInfoCoreService>().IsDeviceConfigured(guid));
                }
                using (var host = new AppHost(folder: folder))
                {
                    Assert.False(Mvx.Resolve<IDeviceInfoCoreService>().IsDeviceConfigured(guid));
                    Assert.Empty(Mvx.Resolve<IDeviceInfoCoreService>().DeviceInfos);
                }
            }
            finally
            {
                System.IO.Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task FirmwareUpdate_UploadsTheServersFirmwareReconnectsAndReportsSuccess()
        {
            using (var host = new AppHost())
            {
                await host.Navigation.Navigate<MenuViewModel>();
                await host.Last<MenuViewModel>().ActivateDemoModeCommand.ExecuteAsync();
                var dashboard = await host.ConnectToDashboard(); // also syncs the GAM data (firmware 1.80) from the server
                await AppHost.Until(() => dashboard.DataPoints.FirmwareVersionShortString == "1.73");
                await host.Navigation.Navigate<UpdateFirmwareViewModel>();
                var update = host.Last<UpdateFirmwareViewModel>();
                update.CheckUpdateAvailableCommand.Execute();
                Assert.True(update.IsUpdateAvailable);
                Assert.Equal("_key_firmware v1.80", update.FirmwareVersion);

                var progress = new List<int>();
                update.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(update.Progress)) progress.Add(update.Progress); };
                await update.StartUpdateCommand.ExecuteAsync();

                Assert.Equal(new[] { 25, 50, 75, 100 }, progress.Distinct());
                Assert.Equal("_key_flashing_firmware", update.ProgressText.Value);
                // The product restarts; after 10 s the screen scans, reconnects and (demo mode) reports success.
                await AppHost.Until(() => update.ProgressText.Value == "_key_fw_update_success_text", 20000);
                Assert.Contains("_key_fw_udate_success_title", host.Dialogs.Titles);
            }
        }

        [Fact]
        public async Task FirmwareRecovery_FlashesAProductInRecoveryMode()
        {
            using (var host = new AppHost())
            {
                var product = (await host.Scan(2))[1];
                product.IsInRecoveryMode = true;

                // The scan list offers the recovery of its series.
                await host.Navigation.Navigate<DeviceScanListViewModel>();
                var list = host.Last<DeviceScanListViewModel>();
                Assert.True(list.DeviceGroups.Single().HasDevicesInRecoveryMode);
                await list.FixDeviceGroupFirmwareCommand.ExecuteAsync(WeltaviaDeviceSeries.GAM);
                var recovery = host.Last<FirmwareRecoveryViewModel>();
                Assert.Equal("_key_update_necessary_text", recovery.Description);

                var progress = new List<float>();
                recovery.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(recovery.Progress)) lock (progress) progress.Add(recovery.Progress); };
                // Syncs the series' firmware (none yet), then flashes it; the success dialog follows the
                // product's restart time (about 8 s), which the test does not wait for.
                _ = recovery.RecoverDevicesCommand.ExecuteAsync();
                await AppHost.Until(() => recovery.Description == "_key_flashing_firmware", 8000);

                Assert.True(recovery.IsRecoveryRunning);
                Assert.False(product.IsInRecoveryMode);
                lock (progress)
                    Assert.Equal(new[] { 1f, 0f, 0.25f, 0.5f, 0.75f, 1f }, progress); // sync, then the upload
            }
        }

        [Fact]
        public async Task FirmwareUpdate_AfterAnUploadCancelledInTheBackground_ANewUploadRuns()
        {
            using (var host = new AppHost())
            {
                var dashboard = await host.ConnectToDashboard();
                var device = Mvx.Resolve<IWeltaviaDeviceCoreService>();
                var product = device.CurrentConnectedDevice.BleProduct;
                await AppHost.Until(() => dashboard.DataPoints.FirmwareVersionShortString == "1.73");
                await host.Navigation.Navigate<UpdateFirmwareViewModel>();
                var update = host.Last<UpdateFirmwareViewModel>();
                update.CheckUpdateAvailableCommand.Execute();
                var progress = new List<int>();
                update.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(update.Progress)) lock (progress) progress.Add(update.Progress); };

                var first = update.StartUpdateCommand.ExecuteAsync();
                await AppHost.Until(() => { lock (progress) return progress.Contains(25); });
                var messenger = Mvx.Resolve<IMvxMessenger>();
                messenger.Publish(new AppRunStateChangedMessage(this, AppRunState.WillResignActive));
                await first;
                messenger.Publish(new AppRunStateChangedMessage(this, AppRunState.WillEnterForeground));
                Assert.Contains("_key_fw_udate_failed_title", host.Dialogs.Titles);

                // Back in the app: reconnected, the same screen uploads again.
                await device.Connect(product);
                lock (progress) progress.Clear();
                await update.StartUpdateCommand.ExecuteAsync();
                lock (progress)
                    Assert.Equal(new[] { 25, 50, 75, 100 }, progress.Distinct());
            }
        }

        [Fact]
        public async Task FirmwareUpdate_FileUnreadable_ReportsTheFailure()
        {
            using (var host = new AppHost())
            {
                await host.ConnectToDashboard();
                var product = Mvx.Resolve<IWeltaviaDeviceCoreService>().CurrentConnectedDevice.BleProduct;
                var store = Mvx.Resolve<MvvmCross.Plugins.File.IMvxFileStore>();
                var path = store.NativePath("fw_1_80.bin");
                OtaCompletedEventArgs completed = null;

                using (var locked = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None)) // the file cannot be read
                    await Mvx.Resolve<IFirmwareUpdateService>().UpdateDevice(product, new Home.Core.Models.FirmwareUpdate.FirmwareFile(WeltaviaDeviceSeries.GAM, path),
                        (s, e) => { }, (s, e) => completed = e, System.Threading.CancellationToken.None);

                Assert.NotNull(completed);
                Assert.False(completed.Success);
            }
        }

        [Fact]
        public async Task FirmwareRecovery_NoFirmwareFileAndNoServer_ReportsTheFailureAndEnds()
        {
            using (var host = new AppHost(serverPassword: "another"))
            {
                // Series data from an earlier sync, without firmware.
                using (var file = Mvx.Resolve<MvvmCross.Plugins.File.IMvxFileStore>().OpenWrite("EndCustomer/GAM/gam/DeviceData/info.txt"))
                    file.WriteByte(0);
                var product = (await host.Scan(2))[1];
                product.IsInRecoveryMode = true;
                var recovery = FirmwareRecoveryViewModel.Create();
                recovery.Prepare(new List<IBleProduct> { product });

                await recovery.RecoverDevicesCommand.ExecuteAsync();

                Assert.False(recovery.IsRecoveryRunning);
                Assert.Contains("_key_fw_udate_failed_title", host.Dialogs.Titles);
            }
        }

        [Fact]
        public async Task DemoMode_OnRegistersSimulatedProducts_OffNeedsACentralThisHostLacks()
        {
            using (var host = new AppHost())
            {
                var appModes = new List<bool>();
                Mvx.Resolve<IMvxMessenger>().Subscribe<AppModeChangedMessage>(m => appModes.Add(m.IsDemoModeActive), MvxReference.Strong);
                var before = host.ProductManager;
                await host.Navigation.Navigate<MenuViewModel>();
                var menu = host.Last<MenuViewModel>();

                await menu.ActivateDemoModeCommand.ExecuteAsync();
                var appState = Mvx.Resolve<IAppStateCoreService>().AppState;
                Assert.True(appState.IsDemoModeActive);
                Assert.IsType<MockBleProductManager>(host.ProductManager);
                Assert.NotSame(before, host.ProductManager);
                Assert.Equal(3, host.ProductManager.BleProductList.Count);
                Assert.Contains("_key_demo_mode", host.Dialogs.Titles);
                Assert.Contains(menu, host.Closed);

                // Off builds the product manager over the registered ICentral; no BLE back end here.
                await Assert.ThrowsAsync<MvxIoCResolveException>(() => menu.DeactivateDemoModeCommand.ExecuteAsync());
                Assert.False(appState.IsDemoModeActive);
                Assert.Equal(new[] { true }, appModes);
            }
        }

        [Fact]
        public async Task LanguageSelection_LoadsTheChosenTranslationsAndKeepsTheChoice()
        {
            using (var host = new AppHost())
            {
                Mvx.Resolve<IMvxAppStart>().Start();
                await host.Last<SplashViewModel>().SyncAndLoadNextScreenCommand.ExecuteAsync();
                var select = host.Last<SelectLanguageViewModel>();
                var cancel = select.Loca["_key_button_cancel"];
                Assert.Equal("Cancel", cancel.Value);
                Assert.Equal("en", select.AllLanguages.Single(l => l.IsSelected).Value.LanguageCode);

                var german = select.AllLanguages.Single(l => l.Value.LanguageCode == "de" && l.Value.CountryCode == "DE");
                Assert.Equal("German", german.Name.Value);
                var refreshed = false;
                cancel.PropertyChanged += (s, e) => refreshed = true;
                select.LanguageSelectedCommand.Execute(german);

                Assert.Same(german, select.AllLanguages.Single(l => l.IsSelected));
                Assert.True(refreshed);
                Assert.Equal("Abbrechen", cancel.Value);
                Assert.Equal(1, host.Settings.Get<Helper.Models.Localisation.Language>(null, "CurrentLanguage").Id);

                await select.ShowFirstStartScreen.ExecuteAsync();
                Assert.True(Mvx.Resolve<IAppDataCoreService>().IsLanguageSelectedOnFirstStart);
                Assert.NotNull(host.Last<FirstStartViewModel>());
            }
        }

        [Fact]
        public async Task GeneralInformations_ShowTheSyncedImprintLegalAndPrivacyPages()
        {
            using (var host = new AppHost())
            {
                Mvx.Resolve<IMvxAppStart>().Start();
                await host.Last<SplashViewModel>().SyncAndLoadNextScreenCommand.ExecuteAsync();
                await host.Navigation.Navigate<MenuViewModel>();
                await host.Last<MenuViewModel>().ShowGeneralInformationsCommand.ExecuteAsync();
                var infos = host.Last<GeneralInformationsViewModel>();

                Assert.StartsWith("<h1>Imprint</h1>", infos.ImprintStringContent);
                Assert.StartsWith("<h1>Legal notice</h1>", infos.LegalStringContent);
                Assert.StartsWith("<h1>Privacy policy</h1>", infos.PrivacyStringContent);
            }
        }

        [Fact]
        public async Task Background_ShortKeepsTheLink_LongDisconnectsAndClosesTheDashboardOnReturn()
        {
            using (var host = new AppHost())
            {
                var dashboard = await host.ConnectToDashboard();
                dashboard.ViewAppeared();
                var device = Mvx.Resolve<IWeltaviaDeviceCoreService>();
                var messenger = Mvx.Resolve<IMvxMessenger>();
                var finished = 0;
                messenger.Publish(new AppRunStateChangedMessage(this, AppRunState.WillResignActive, () => finished++));
                messenger.Publish(new AppRunStateChangedMessage(this, AppRunState.WillEnterForeground, () => finished++));
                await AppHost.Until(() => finished == 2); // back within 10 s: the delayed disconnect is called off
                Assert.True(device.IsConnected);

                messenger.Publish(new AppRunStateChangedMessage(this, AppRunState.WillResignActive, () => finished++));
                await AppHost.Until(() => finished == 3, 12000);
                Assert.False(device.IsConnected);
                messenger.Publish(new AppRunStateChangedMessage(this, AppRunState.WillEnterForeground));
                await AppHost.Until(() => { lock (host.Closed) return host.Closed.Contains(dashboard); });
                Assert.Contains("_key_connection_lost", host.Dialogs.Titles);
            }
        }

        [Fact]
        public async Task ErrorScreens_CommandsRescanRetryAndCloseTheirOverlay()
        {
            using (var host = new AppHost())
            {
                await host.Navigation.Navigate<DeviceNotFoundViewModel>();
                var notFound = host.Last<DeviceNotFoundViewModel>();
                await notFound.RescanCommand.ExecuteAsync();
                Assert.Contains(notFound, host.Closed);
                Assert.IsType<DeviceScanViewModel>(host.Opened.Last());

                await host.Navigation.Navigate(typeof(ConnectionFailedViewModel), new ConnectionFailedViewModel.Param { nextScreenType = typeof(MenuViewModel) });
                var failed = host.Last<ConnectionFailedViewModel>();
                await failed.RetryCommand.ExecuteAsync();
                Assert.Contains(failed, host.Closed);
                Assert.IsType<MenuViewModel>(host.Opened.Last());

                foreach (IMvxViewModel screen in new IMvxViewModel[] { new EnableBTViewModel(), new ConnectionLostViewModel() })
                {
                    await host.Navigation.Navigate<IMvxViewModel>(typeof(BlurOverlayViewModel), screen);
                    var overlay = host.Last<BlurOverlayViewModel>();
                    await overlay.ShowInitialViewCommand.ExecuteAsync();
                    ((dynamic)screen).CloseOverlayCommand.Execute();
                    await AppHost.Until(() => { lock (host.Closed) return host.Closed.Contains(overlay) && host.Closed.Contains(screen); });
                }

                // Retry after a failed connection: scans, finds the device again and connects anew.
                var product = (await host.Scan(2))[1];
                var info = new ConfiguredDeviceInfo(product.Uuid, product.DeviceUniqueId, product.DeviceSeries, product.DeviceVariant, product.Name, false);
                await host.Navigation.Navigate<ConnectionFailedRefreshViewModel, ConfiguredDeviceInfo>(info);
                await host.Last<ConnectionFailedRefreshViewModel>().RetryCommand.ExecuteAsync();
                var connect = host.Last<ConnectToDeviceViewModel>();
                Assert.Same(info, connect.DeviceInfo);
            }
        }
    }
}
