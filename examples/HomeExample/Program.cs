using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ComLib;
using Home.Core;
using Home.Core.Services.Interfaces;
using Home.Core.Utils;
using Home.Core.ViewModels;
using HomeBackendServer;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Logging;
using MvvmCross.Plugins.File;
using NativeServices.Abstractions.Services;
using Talralor.BleLibrary;

namespace HomeExample
{
    /// <summary>
    /// Does what the Android head does (036's Setup) on a console: unlocks the BLE library, registers
    /// the file store and the platform services, creates Home.Core's App and starts its navigation;
    /// the backend the app syncs from is the stand-in server on 127.0.0.1.
    /// </summary>
    internal static class Program
    {
        private static async Task Main()
        {
            Console.WriteLine("1. KeyManager.Unlock with Setup's unlock code");
            UnlockKeys();

            var folder = Path.Combine(Path.GetTempPath(), "HomeExample-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var server = new BackendServer(BackendServer.DefaultDataFolder, AppConfig.UserName, AppConfig.Password))
            {
                server.Start();
                AppConfig.AzureBaseUrl = server.BaseUrl;
                Console.WriteLine($"2. Backend stand-in at {server.BaseUrl}; file store in {folder}");

                // What MvvmCross' setup provides, then Setup.RegisterServices.
                MvxSimpleIoCContainer.Initialize();
                Mvx.RegisterSingleton<IMvxLog>(new MvxTextWriterLog(MvxLogLevel.Warn));
                Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(new MvxImmediateMainThreadDispatcher());
                var navigation = new MvxNavigationService();
                navigation.AfterNavigate += (s, e) => Console.WriteLine($"   [navigation] opened {e.ViewModel.GetType().Name}");
                navigation.AfterClose += (s, e) => Console.WriteLine($"   [navigation] closed {e.ViewModel.GetType().Name}");
                Mvx.RegisterSingleton<IMvxNavigationService>(navigation);
                Mvx.RegisterSingleton<IMvxFileStore>(new MvxIoFileStoreBase(true, folder));
                Mvx.RegisterSingleton<IAppService>(new ConsoleAppService());
                Mvx.RegisterSingleton<IDeviceService>(new ConsoleDeviceService());
                // No BLE back end exists for this host (the Android one needs Android), so no
                // ICentral is registered: App falls back to simulation by its own code.
                Mvx.RegisterSingleton<IPermissionService>(new ConsolePermissionService());
                Mvx.RegisterSingleton<ISettingsStoreService>(new JsonSettingsStoreService(Path.Combine(folder, "settings.json")));
                Mvx.LazyConstructAndRegisterSingleton<IDialogService, ConsoleDialogService>();
                Console.WriteLine("3. Platform services registered (no ICentral: no BLE back end for this host)");

                new App().Initialize();
                Console.WriteLine($"4. App.Initialize: simulation {BleProductManagerFactory.IsSimulation}, product manager {Mvx.Resolve<IBleProductManager>().GetType().Name}");

                Console.WriteLine("5. Navigation start");
                SplashViewModel splash = null;
                navigation.AfterNavigate += (s, e) => splash = splash ?? e.ViewModel as SplashViewModel;
                Mvx.Resolve<IMvxAppStart>().Start();
                splash.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(SplashViewModel.Progress))
                        Console.WriteLine($"   [splash] progress {splash.Progress:0.0}");
                };
                await splash.SyncAndLoadNextScreenCommand.ExecuteAsync();

                var store = Mvx.Resolve<IMvxFileStore>();
                var synced = Mvx.Resolve<IAppDataCoreService>().GetLastSyncSuccessTimestamp("DeviceApp", DateTime.MinValue);
                Console.WriteLine($"6. App data synced from the server: {server.RequestCount} requests, data of {synced:u}");
                foreach (var file in Directory.GetFiles(store.NativePath("EndCustomer"), "*", SearchOption.AllDirectories))
                    Console.WriteLine($"   {Path.GetRelativePath(folder, file)}");
                Console.WriteLine($"   translations loaded: {Mvx.Resolve<IAppLanguageCoreService>().AreTranslationsLoaded}, " +
                                  $"language {Mvx.Resolve<IAppLanguageCoreService>().SelectedLanguage.LanguageCode}, \"_key_button_cancel\" = \"{splash.Loca["_key_button_cancel"].Value}\"");
            }
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Setup.UnlockKeys: each of the four space-separated parts goes through Convert.ToByte(part, 16).
        /// </summary>
        private static void UnlockKeys()
        {
            const string UNLOCK_CODE = "055a3f77cfcb4c0498d022d17030e2b8b21e7a5dae044944b71bfff55fbbd7c2 " +
                                       "ed0a653be6e54fc2a2f2c04ef30a24fa0907310a0f0b4ec98c1fcb7afe3baaf1 " +
                                       "27839320ade540eeafc510cb31b37c47b6a19a400f9a4d698b8e03c0f3ba31e0 " +
                                       "5565210b8f3941179230a4d76054a517dcf55f8e285948839b01cbb7854c813b";
            try
            {
                var unlockBytes = UNLOCK_CODE.Split(' ').Select(c => Convert.ToByte(c, 16)).ToArray();
                KeyManager.Unlock(unlockBytes);
                Console.WriteLine("   unlocked");
            }
            catch (OverflowException e)
            {
                // A 64-digit part does not fit a byte: Setup's conversion fails before the key
                // reaches KeyManager.
                Console.WriteLine($"   Setup's conversion: {e.GetType().Name}: {e.Message}");
            }
            try
            {
                // The same code read as the hex bytes it spells.
                KeyManager.Unlock(Convert.FromHexString(UNLOCK_CODE.Replace(" ", "")));
                Console.WriteLine("   unlocked");
            }
            catch (KeyExpiredException e)
            {
                Console.WriteLine($"   KeyManager refuses the key: {e.GetType().Name}: {e.Message}");
            }
        }
    }
}
