/*
 * Contract for reading the device's language, country and locale identifiers, its model and its OS
 * (Android or iOS), checking location services and opening their settings.
 */
namespace NativeServices.Abstractions.Services
{
    public interface IDeviceService
    {
        string LanguageIdentifier { get; }
        string CountryIdentifier { get; }
        string LocaleIdentifier { get; }

        bool AreLocationServicesEnabled { get; }

        void DisplayDeviceLocationSettings();

        OperatingSystem OS { get; }

        string DeviceModel { get; }
    }

    public enum OperatingSystem { Android, iOS };
}
