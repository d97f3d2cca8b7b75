/*
 * Typed key-value settings contract; an omitted key becomes the calling member's name via
 * CallerMemberName.
 */
using System.Runtime.CompilerServices;

namespace NativeServices.Abstractions.Services
{
    public interface ISettingsStoreService
    {
        void Set<T>(T value, [CallerMemberName] string key = "");
        T Get<T>(T defaultValue = default(T), [CallerMemberName] string key = "");
        void CleanAll();
    }
}
