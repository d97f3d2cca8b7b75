using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ComLib.DataPoint;
using ComLib.Mock;
using Home.Core.Models;
using Home.Core.Services.Interfaces;
using Home.Core.ViewModels;
using Home.Core.ViewModels.DeviceSetup;
using Home.Core.ViewModels.Gam;
using Home.Core.ViewModels.Gam.Fan;
using Home.Core.ViewModels.Gam.Filter;
using Home.Core.ViewModels.Gam.Light;
using Home.Core.ViewModels.Gam.Setup;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace Home.Core.Tests
{
    public class DeviceTests
    {
        [Fact]
        public async Task FirstStartAndDeviceScan_ListsTheMockProductsAndConnectsOne()
        {
            using (var host = new AppHost())
            {
                // A device saved by an earlier setup.
                var saved = (await host.Scan(2))[1];
                Mvx.Resolve<IDeviceInfoCoreService>().AddOrReplaceDeviceInfo(
                    new ConfiguredDeviceInfo(saved.Uuid, saved.DeviceUniqueId, saved.DeviceSeries, saved.DeviceVariant, saved.Name, false));

                await host.Navigation.Navigate<FirstStartViewModel>();
                var firstStart = host.Last<FirstStartViewModel>();
                await firstStart.RefreshDevicesAvailabilityCommand.ExecuteAsync(600);
                var listed = Assert.Single(firstStart.ConfiguredDevices);
                Assert.True(listed.IsReachable);

                // Scan: the other two GAM products are listed as unconfigured.
                await DeviceScanViewModel.Create().ScanForDevicesCommand.ExecuteAsync(700);
                var group = Assert.Single(host.Last<DeviceScanListViewModel>().DeviceGroups);
                Assert.Equal(WeltaviaDeviceSeries.GAM, group.Series);
                Assert.Equal(2, group.DeviceCount);

                // Selecting the saved device connects it.
                await firstStart.ItemSelectedCommand.ExecuteAsync(listed);
                var connect = await host.ShowOverlay<ConnectToDeviceViewModel>();
                connect.ViewAppearing();
                await connect.ConnectToDeviceCommand.ExecuteAsync();

                Assert.True(connect.ConnectionSuccess);
                Assert.True(Mvx.Resolve<IWeltaviaDeviceCoreService>().IsConnected);
                Assert.NotNull(host.Last<DashboardViewModel>());
            }
        }

        [Fact]
        public async Task FirstStart_DestroyedView_StopsFollowingTheDeviceList()
        {
            using (var host = new AppHost())
            {
                await host.Navigation.Navigate<FirstStartViewModel>();
                var firstStart = host.Last<FirstStartViewModel>();
                var refreshed = 0;
                firstStart.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(firstStart.ConfiguredDevices)) refreshed++; };
                var devices = Mvx.Resolve<IDeviceInfoCoreService>();

                firstStart.ViewDestroy(viewFinishing: false); // view recreated: the list is still followed
                devices.AddOrReplaceDeviceInfo(new ConfiguredDeviceInfo("a", null, 0xFC, 1, "A", false));
                Assert.True(refreshed > 0);

                firstStart.ViewDestroy();
                refreshed = 0;
                devices.AddOrReplaceDeviceInfo(new ConfiguredDeviceInfo("b", null, 0xFC, 1, "B", false));
                Assert.Equal(0, refreshed);
            }
        }

        [Fact]
        public async Task ConnectedProduct_ReportingIdle_ClearsTheDeviceAndPublishesTheDisconnect()
        {
            using (var host = new AppHost())
            {
                await host.ConnectToDashboard();
                var device = Mvx.Resolve<IWeltaviaDeviceCoreService>();
                var disconnects = 0;
                Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>().Subscribe<Home.Core.Models.Messages.DisconnectMessage>(m => disconnects++, MvvmCross.Plugins.Messenger.MvxReference.Strong);

                ((MockBleProduct)device.CurrentConnectedDevice.BleProduct).Teardown(); // out of range

                Assert.Null(device.CurrentConnectedDevice);
                Assert.Equal(1, disconnects);
            }
        }

        [Fact]
        public async Task ConnectionStateChanged_SubscribedBeforeAnyConnect_ReportsTheConnect()
        {
            using (var host = new AppHost())
            {
                var states = new List<ComLib.ConnectionState>();
                Mvx.Resolve<IWeltaviaDeviceCoreService>().ConnectionStateChanged += (s, e) => { lock (states) states.Add(e.NewState); };

                await host.ConnectToDashboard();

                lock (states)
                    Assert.Contains(ComLib.ConnectionState.Ready, states);
            }
        }

        [Fact]
        public void FanAndLight_WithoutAConnectedDevice_ShowNoAmbientProgressAndCancel()
        {
            using (var host = new AppHost())
            {
                var fan = new FanViewModel();
                Assert.Null(fan.AmbientLightSpecialProgress);
                fan.Cancel();
                var light = new LightViewModel();
                Assert.Null(light.AmbientLightSpecialProgress);
                light.Cancel();
            }
        }

        [Fact]
        public async Task SetupWizard_FromTheScanListsConnectThroughTheQrCode_SavesTheNamedColouredProduct()
        {
            using (var host = new AppHost())
            {
                await host.Scan(2);
                await host.Navigation.Navigate<DeviceScanListViewModel>();
                await host.Last<DeviceScanListViewModel>().ConnectToDeviceGroupCommand.ExecuteAsync(WeltaviaDeviceSeries.GAM);
                // The camera reads Duofresh_1's label: series 0xFC, variant 1, number 1.
                host.Last<Connect1ViewModel>().NewQRResultCommand.Execute("https://home?FC01-0000001-K9P2");
                var connect = await host.WaitFor<Connect2ViewModel>();
                await connect.ConnectAndShowNextScreenCommand.ExecuteAsync();

                await host.Last<ClosePlateViewModel>().ShowNameProductViewCommand.ExecuteAsync();
                var name = host.Last<NameProductViewModel>();
                name.DeviceInfo.UserSetName = "Kitchen";
                await name.SaveCommand.ExecuteAsync();
                var color = host.Last<SetProductColorViewModel>();
                color.SelectedColorAtIndexCommand.Execute(2);
                await color.SaveCommand.ExecuteAsync();
                var configure = host.Last<ConfigureDeviceViewModel>();
                await configure.ConfigureDevice.ExecuteAsync();

                Assert.True(configure.ConfigurationDone);
                var saved = Mvx.Resolve<IDeviceInfoCoreService>().GetDeviceInfo(name.DeviceInfo.GUID);
                Assert.Equal("Kitchen", saved.UserSetName);
                Assert.Equal(color.ColorSelectionList[2].Color.ARGB, saved.Color.ARGB);
            }
        }

        [Fact]
        public async Task SetupWizard_InDemoModeByTheManualCode_ReachesTheClosePlateStep()
        {
            using (var host = new AppHost())
            {
                await host.Navigation.Navigate<Home.Core.ViewModels.Menu.MenuViewModel>();
                await host.Last<Home.Core.ViewModels.Menu.MenuViewModel>().ActivateDemoModeCommand.ExecuteAsync();
                await host.Navigation.Navigate<Connect1ViewModel>();
                await host.Last<Connect1ViewModel>().ManuallyConnectToDeviceCommand.ExecuteAsync();
                await host.Last<ConnectFallbackViewModel>().ConnectToDeviceCommand.ExecuteAsync(); // no code needed in demo mode
                await host.Last<Connect2ViewModel>().ConnectAndShowNextScreenCommand.ExecuteAsync();

                Assert.NotNull(host.Last<ClosePlateViewModel>());
            }
        }

        [Fact]
        public async Task Information_ShowsTheConnectedProductAndOpensItsRename()
        {
            using (var host = new AppHost())
            {
                var dashboard = await host.ConnectToDashboard();
                await dashboard.ShowInfoScreenCommand.ExecuteAsync();
                var info = host.Last<InformationViewModel>();
                Assert.Equal("Duofresh_1", info.DeviceInfo.UserSetName);
                await AppHost.Until(() => info.DataPoints.FirmwareVersionShortString == "1.73");

                await info.ChangeNameAndPasswordCommand.ExecuteAsync();
                Assert.Same(info.DeviceInfo, host.Last<ChangeDeviceNameViewModel>().DeviceInfo);
                await info.CloseCommand.ExecuteAsync();
                Assert.Contains(info, host.Closed);
            }
        }

        [Fact]
        public async Task ChangeDeviceColor_FromTheInformation_MarksAndKeepsTheChosenColour()
        {
            using (var host = new AppHost())
            {
                var dashboard = await host.ConnectToDashboard();
                await dashboard.ShowInfoScreenCommand.ExecuteAsync();
                await host.Last<InformationViewModel>().ChangeColorCommand.ExecuteAsync();
                var color = host.Last<ChangeDeviceColorViewModel>();
                color.SelectedColorAtIndexCommand.Execute(3);
                await color.CloseCommand.ExecuteAsync();

                await host.Last<InformationViewModel>().ChangeColorCommand.ExecuteAsync();
                var again = host.Last<ChangeDeviceColorViewModel>();
                again.SetSelectedColor.Execute();
                Assert.Equal(new[] { 3 }, Enumerable.Range(0, again.ColorSelectionList.Count).Where(i => again.ColorSelectionList[i].IsSelected));
                Assert.Equal(again.ColorSelectionList[3].Color.ARGB, again.BackgroundColor.ARGB);
            }
        }

        [Fact]
        public async Task DashboardFanAndLight_WriteToTheProductAndFollowItsNotifications()
        {
            using (var host = new AppHost())
            {
                var dashboard = await host.ConnectToDashboard();
                var product = (MockBleProduct)Mvx.Resolve<IWeltaviaDeviceCoreService>().CurrentConnectedDevice.BleProduct;
                var changed = new List<string>();
                dashboard.DataPoints.PropertyChanged += (s, e) => { lock (changed) changed.Add(e.PropertyName); };
                await AppHost.Until(() => dashboard.DataPoints.FanSpeedPercent == 50 && dashboard.DataPoints.OrientationLightIntensityPercent > 0 || changed.Count > 100);
                await Task.Delay(500); // the dashboard enables its notifications in the background

                // Fan on in the fan view model: written to the product.
                await dashboard.ShowFanScreenCommand.ExecuteAsync();
                var fan = await host.ShowOverlay<FanViewModel>();
                Assert.Equal(1, fan.SelectedSegmentId); // Off (until read), starts the read
                await AppHost.Until(() => { lock (changed) return changed.Contains(nameof(dashboard.DataPoints.OdourExtractionMode)); });
                Assert.Equal(1, fan.SelectedSegmentId); // Off, as read
                fan.SelectedSegmentId = 2;
                await AppHost.Until(() => { product.GetValue(DpId.DP_ODOUR_EXTRACTION_MODE, out OnOffAuto mode); return mode == OnOffAuto.On; });
                Assert.Equal(OnOffAuto.On, dashboard.DataPoints.OdourExtractionMode);
                await Task.Delay(700); // the product ends its write handling (it sets the fan from the set value)

                // The product's fan speed changes: its notification reaches the view model's data points.
                product.SetValue(DpId.DP_ODOUR_EXTRACTION_FAN, (byte)80);
                await AppHost.Until(() => dashboard.DataPoints.FanSpeedPercent == 80);
                Assert.True(dashboard.DataPoints.IsFanOn);

                // Light on in the light view model.
                await dashboard.ShowLightScreenCommand.ExecuteAsync();
                var light = await host.ShowOverlay<LightViewModel>();
                lock (changed) changed.Clear();
                Assert.Equal(0, light.SelectedSegmentId); // starts the read
                await AppHost.Until(() => { lock (changed) return changed.Contains(nameof(dashboard.DataPoints.OrientationLightMode)); });
                Assert.Equal(0, light.SelectedSegmentId); // Off, as read
                light.SelectedSegmentId = 1;
                await AppHost.Until(() => { product.GetValue(DpId.DP_ORIENTATION_LIGHT_MODE, out OnOffAuto mode); return mode == OnOffAuto.On; });
                await Task.Delay(700); // the product ends its write handling

                // A notification of the product reaches the view model's data points.
                product.SetValue(DpId.DP_ORIENTATION_LIGHT_LED, (byte)30);
                await AppHost.Until(() => dashboard.DataPoints.OrientationLightIntensityPercent == 30);
            }
        }

        [Fact]
        public async Task FilterStatusAndWizard_ResetTheFilterUsage()
        {
            using (var host = new AppHost())
            {
                var dashboard = await host.ConnectToDashboard();
                await dashboard.ShowFilterScreenCommand.ExecuteAsync();
                var filter = host.Last<FilterStatusViewModel>();
                await AppHost.Until(() => filter.DeviceDataPoints.FilterUsage == 4);
                Assert.EndsWith(": _key_exchange", filter.DeviceDataPoints.FilterUsageString);
                await Task.Delay(500); // the filter usage notification is enabled in the background

                await filter.ChangeFilterCommand.ExecuteAsync();
                var start = await host.ShowOverlay<StartFilterExchangeViewModel>();
                await start.LoadNextScreenCommand.ExecuteAsync();
                await host.Last<GamFilterExchange1ViewModel>().LoadNextScreen.ExecuteAsync();
                await host.Last<GamFilterExchange2ViewModel>().LoadNextScreen.ExecuteAsync();
                await host.Last<GamFilterExchange3ViewModel>().LoadNextScreen.ExecuteAsync();
                await host.Last<GamFilterExchange4ViewModel>().LoadNextScreen.ExecuteAsync();
                host.Last<GamFilterExchange5ViewModel>().DismissOverlayCommand.Execute();

                // The product resets its usage on the filter change command and notifies it.
                await AppHost.Until(() => filter.DeviceDataPoints.FilterUsage == 0);
            }
        }

        [Fact]
        public async Task TrailingDurationAndAfterglowPeriod_AreWrittenToTheProduct()
        {
            using (var host = new AppHost())
            {
                var dashboard = await host.ConnectToDashboard();
                var product = (MockBleProduct)Mvx.Resolve<IWeltaviaDeviceCoreService>().CurrentConnectedDevice.BleProduct;
                await AppHost.Until(() => dashboard.DataPoints.FanFollowUpTime == 1 && dashboard.DataPoints.OrientationLightFollowUpTime == 1);

                await dashboard.ShowFanScreenCommand.ExecuteAsync();
                var fan = await host.ShowOverlay<FanViewModel>();
                await fan.SelectTrailingDurationCommand.ExecuteAsync();
                var trailing = host.Last<TrailingDurationViewModel>();
                Assert.True(trailing.TrailingDurationItems.Single(i => i.CValue == 1).IsSelected);
                trailing.TrailingDurationItemSelectedCommand.Execute(trailing.TrailingDurationItems.Single(i => i.CValue == 3));
                Assert.Equal(new[] { 3 }, trailing.TrailingDurationItems.Where(i => i.IsSelected).Select(i => i.CValue));
                await AppHost.Until(() => { product.GetValue(DpId.DP_ODOUR_EXTRACTION_FOLLOW_UP_TIME, out int v); return v == 3; });

                await dashboard.ShowLightScreenCommand.ExecuteAsync();
                var light = await host.ShowOverlay<LightViewModel>();
                await light.SelectAfterglowPeriodCommand.ExecuteAsync();
                var afterglow = host.Last<AfterglowPeriodViewModel>();
                afterglow.AfterglowPeriodItemSelectedCommand.Execute(afterglow.AfterglowPeriodItems.Single(i => i.CValue == 4));
                await AppHost.Until(() => { product.GetValue(DpId.DP_ORIENTATION_LIGHT_FOLLOW_UP_TIME, out int v); return v == 4; });
                Assert.Equal(4, dashboard.DataPoints.OrientationLightFollowUpTime);
            }
        }
    }
}
