using System;
using System.IO;
using System.Threading.Tasks;
using ComLib;
using ComLib.Mock;
using Helper.Interfaces;
using Home.Core.Services.Interfaces;
using Home.Core.ViewModels;
using Home.Core.ViewModels.Menu;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using Xunit;

namespace Home.Core.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task Start_RegistersServicesOpensSplashWhichSyncsFromTheServerAndMovesOn()
        {
            using (var host = new AppHost())
            {
                // App.Initialize: helpers, services and (no central here: simulation) the product manager.
                Assert.IsType<MockBleProductManager>(Mvx.Resolve<IBleProductManager>());
                Assert.True(BleProductManagerFactory.IsSimulation);
                Assert.NotNull(Mvx.Resolve<ISyncHelper>());
                Assert.NotNull(Mvx.Resolve<IAppDataSyncCoreService>());

                Mvx.Resolve<IMvxAppStart>().Start();
                var splash = host.Last<SplashViewModel>();
                Assert.NotNull(splash);

                var progress = new System.Collections.Generic.List<float>();
                splash.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(SplashViewModel.Progress)) progress.Add(splash.Progress); };
                await splash.SyncAndLoadNextScreenCommand.ExecuteAsync();

                // Downloaded and unzipped the app data (translations) from the stand-in server.
                var store = Mvx.Resolve<IMvxFileStore>();
                Assert.True(store.Exists("EndCustomer/DeviceApp/V1/DeviceData/loca/en.json"));
                Assert.False(store.Exists("tmp.zip"));
                Assert.True(host.Server.RequestCount >= 4);
                Assert.True(Mvx.Resolve<IAppDataCoreService>().GetLastSyncSuccessTimestamp("DeviceApp", DateTime.MinValue) > DateTime.MinValue);
                Assert.Equal(new[] { 0.3f, 0.6f, 1.0f }, progress);
                Assert.Equal("OK", splash.Loca["_key_button_ok"].Value);

                // Closed itself and moved on to the language selection (first start).
                Assert.Contains(splash, host.Closed);
                Assert.NotNull(host.Last<SelectLanguageViewModel>());
            }
        }
    }
}
