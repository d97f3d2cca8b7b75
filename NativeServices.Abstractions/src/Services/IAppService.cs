/*
 * Contract exposing a read-only AppInfo that carries the version string.
 */
using NativeServices.Abstractions.Models;

namespace NativeServices.Abstractions.Services
{
    public interface IAppService
    {
        AppInfo AppInfo { get; }
    }
}
