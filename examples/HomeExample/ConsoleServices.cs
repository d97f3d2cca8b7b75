using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NativeServices.Abstractions.Models;
using NativeServices.Abstractions.Services;
using Newtonsoft.Json;

namespace HomeExample
{
    // Console implementations of the platform services (037) that the Android head registers
    // (038's AndroidAppService, AndroidDeviceService, AndroidDialogService and the permission and
    // settings-store services).

    internal class ConsoleAppService : IAppService
    {
        public AppInfo AppInfo { get; } = new AppInfo(typeof(ConsoleAppService).Assembly.GetName().Version.ToString());
    }

    internal class ConsoleDeviceService : IDeviceService
    {
        public string LanguageIdentifier => System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        public string CountryIdentifier => System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
        public string LocaleIdentifier => System.Globalization.CultureInfo.CurrentCulture.Name.Replace('-', '_');
        public bool AreLocationServicesEnabled => false;
        public void DisplayDeviceLocationSettings() { }
        public NativeServices.Abstractions.Services.OperatingSystem OS => NativeServices.Abstractions.Services.OperatingSystem.Android;
        public string DeviceModel => Environment.MachineName;
    }

    /// <summary>
    /// A console process needs no runtime permission: every one is granted.
    /// </summary>
    internal class ConsolePermissionService : IPermissionService
    {
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            => Task.FromResult(permissions.ToDictionary(p => p, p => PermissionStatus.Granted));
        public bool OpenAppSettings() => false;
    }

    /// <summary>
    /// Prints the dialog and answers with its first button.
    /// </summary>
    internal class ConsoleDialogService : IDialogService
    {
        public Task<bool> ShowMessage(string title, string message, string positiveButton, string negativeButton = null)
        {
            Console.WriteLine($"   [dialog] {title}: {message} [{positiveButton}]");
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// The settings store as a JSON file: each value is kept as its JSON text.
    /// </summary>
    internal class JsonSettingsStoreService : ISettingsStoreService
    {
        private readonly string path;
        private readonly Dictionary<string, string> values;

        public JsonSettingsStoreService(string path)
        {
            this.path = path;
            values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public void Set<T>(T value, string key = "")
        {
            lock (values)
            {
                values[key] = JsonConvert.SerializeObject(value);
                File.WriteAllText(path, JsonConvert.SerializeObject(values));
            }
        }

        public T Get<T>(T defaultValue = default(T), string key = "")
        {
            lock (values)
                return values.TryGetValue(key, out var json) ? JsonConvert.DeserializeObject<T>(json) : defaultValue;
        }

        public void CleanAll()
        {
            lock (values)
            {
                values.Clear();
                File.WriteAllText(path, "{}");
            }
        }
    }
}
