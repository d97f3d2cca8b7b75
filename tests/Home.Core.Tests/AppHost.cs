using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ComLib;
using ComLib.Mock;
using HomeBackendServer;
using Home.Core.Utils;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Logging;
using MvvmCross.Plugins.File;
using NativeServices.Abstractions.Models;
using NativeServices.Abstractions.Services;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Home.Core.Tests
{
    /// <summary>
    /// Does what the Android head does, for a test: a fresh container, the platform services (037) as
    /// small test implementations, the file store on a temporary folder, the backend stand-in, no
    /// BLE central; then App.Initialize. Records what the navigation service opens and closes.
    /// </summary>
    internal sealed class AppHost : IDisposable
    {
        public readonly string Folder;
        public readonly BackendServer Server;
        public readonly MvxNavigationService Navigation = new MvxNavigationService();
        public readonly List<IMvxViewModel> Opened = new List<IMvxViewModel>();
        public readonly List<IMvxViewModel> Closed = new List<IMvxViewModel>();
        public readonly TestDialogService Dialogs = new TestDialogService();
        public readonly TestPermissionService Permissions = new TestPermissionService();
        public readonly HomeExample.JsonSettingsStoreService Settings;
        private readonly bool ownsFolder;

        public AppHost(bool initializeApp = true, string folder = null, string serverPassword = null)
        {
            ownsFolder = folder == null;
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "homecore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Settings = new HomeExample.JsonSettingsStoreService(Path.Combine(Folder, "settings.json"));
            Server = new BackendServer(BackendServer.DefaultDataFolder, AppConfig.UserName, serverPassword ?? AppConfig.Password);
            Server.Start();
            AppConfig.AzureBaseUrl = Server.BaseUrl;
            BleProductManagerFactory.IsSimulation = false;

            MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton<IMvxLog>(new MvxTextWriterLog(MvxLogLevel.Fatal));
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(new MvxImmediateMainThreadDispatcher());
            Mvx.RegisterSingleton<IMvxNavigationService>(Navigation);
            Navigation.BeforeNavigate += (s, e) => { lock (Opened) Opened.Add(e.ViewModel); };
            Navigation.AfterClose += (s, e) => { lock (Closed) Closed.Add(e.ViewModel); };

            Mvx.RegisterSingleton<IMvxFileStore>(new MvxIoFileStoreBase(true, Folder));
            Mvx.RegisterSingleton<IAppService>(new TestAppService());
            Mvx.RegisterSingleton<IDeviceService>(new TestDeviceService());
            Mvx.RegisterSingleton<IPermissionService>(Permissions);
            Mvx.RegisterSingleton<ISettingsStoreService>(Settings);
            Mvx.RegisterSingleton<IDialogService>(Dialogs);

            if (initializeApp)
            {
                // As MvvmCross' setup: the app is kept in the container (the messenger holds its subscriber weakly).
                var app = new App();
                app.Initialize();
                Mvx.RegisterSingleton<IMvxApplication>(app);
            }
        }

        public IBleProductManager ProductManager => Mvx.Resolve<IBleProductManager>();

        public T Last<T>() where T : class, IMvxViewModel
        {
            lock (Opened)
                return Opened.OfType<T>().LastOrDefault();
        }

        public async Task<T> WaitFor<T>(int timeoutMillis = 5000) where T : class, IMvxViewModel
        {
            await Until(() => Last<T>() != null, timeoutMillis);
            return Last<T>();
        }

        public static async Task Until(Func<bool> condition, int timeoutMillis = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("condition not met in " + timeoutMillis + " ms");
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Scans the mock products for a moment and returns them.
        /// </summary>
        public async Task<List<MockBleProduct>> Scan(int count)
        {
            var manager = ProductManager;
            manager.Clear();
            manager.StartScan();
            await Until(() => manager.BleProductList.Count >= count);
            manager.StopScan();
            return manager.BleProductList.Cast<MockBleProduct>().ToList();
        }

        /// <summary>
        /// Saves a scanned product as configured (what the setup wizard ends with) and connects it
        /// through ConnectToDeviceViewModel, which opens the dashboard.
        /// </summary>
        public async Task<Home.Core.ViewModels.Gam.DashboardViewModel> ConnectToDashboard(int productIndex = 1)
        {
            var product = (await Scan(productIndex + 1))[productIndex];
            var info = new Home.Core.Models.ConfiguredDeviceInfo(product.Uuid, product.DeviceUniqueId, product.DeviceSeries, product.DeviceVariant, product.Name, false);
            Mvx.Resolve<Home.Core.Services.Interfaces.IDeviceInfoCoreService>().AddOrReplaceDeviceInfo(info);
            var connect = Home.Core.ViewModels.ConnectToDeviceViewModel.Create();
            connect.Prepare(new Home.Core.ViewModels.ConnectToDeviceViewModel.Param { Product = product, DeviceInfo = info });
            connect.ViewAppearing();
            await connect.ConnectToDeviceCommand.ExecuteAsync();
            return Last<Home.Core.ViewModels.Gam.DashboardViewModel>();
        }

        /// <summary>
        /// What the overlay's view does when it appears: shows the view model it was given.
        /// </summary>
        public async Task<T> ShowOverlay<T>() where T : class, IMvxViewModel
        {
            var overlay = Last<Home.Core.ViewModels.BlurOverlayViewModel>();
            await overlay.ShowInitialViewCommand.ExecuteAsync();
            return Last<T>();
        }

        public void Dispose()
        {
            // Some view models unsubscribe in their finalizer through the container; this host's
            // container is gone by then.
            lock (Opened)
                foreach (var viewModel in Opened)
                    GC.SuppressFinalize(viewModel);
            Server.Dispose();
            if (ownsFolder)
                try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    internal class TestAppService : IAppService
    {
        public AppInfo AppInfo { get; } = new AppInfo("1.0.0-test");
    }

    internal class TestDeviceService : IDeviceService
    {
        public string LanguageIdentifier => "en";
        public string CountryIdentifier => "GB";
        public string LocaleIdentifier => "en_GB";
        public bool AreLocationServicesEnabled => true;
        public void DisplayDeviceLocationSettings() { }
        public NativeServices.Abstractions.Services.OperatingSystem OS => NativeServices.Abstractions.Services.OperatingSystem.Android;
        public string DeviceModel => "test";
    }

    internal class TestPermissionService : IPermissionService
    {
        public readonly Dictionary<Permission, PermissionStatus> Status = new Dictionary<Permission, PermissionStatus>();
        public int SettingsOpened;

        private PermissionStatus Of(Permission permission) => Status.TryGetValue(permission, out var s) ? s : PermissionStatus.Granted;

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Of(permission));
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            => Task.FromResult(permissions.ToDictionary(p => p, Of));
        public bool OpenAppSettings() { SettingsOpened++; return true; }
    }

    internal class TestDialogService : IDialogService
    {
        public readonly List<string> Titles = new List<string>();
        public bool Answer = true;

        public Task<bool> ShowMessage(string title, string message, string positiveButton, string negativeButton = null)
        {
            lock (Titles) Titles.Add(title);
            return Task.FromResult(Answer);
        }
    }
}
