using NativeServices.Abstractions.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NativeServices.Abstractions.Services
{
    /// <summary>
    /// Permission checks and requests go through here so app code never touches the platform
    /// permission APIs directly.
    /// </summary>
    public interface IPermissionService
    {
        /// <summary>
        /// Gets whether or not the user should be shown an educational UI describing
        /// the need for the permission.
        /// </summary>
        /// <exception cref="System.ArgumentException">Thrown when the permission is not part of the manifest on Android or the plist on iOS.</exception>
        /// <exception cref="System.ArgumentException">Thrown when the permission does not match a supported type.</exception>"
        /// <param name="permission">Permission to check.</param>
        /// <returns>True if an educational UI should be shown.</returns>
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);

        /// <summary>
        /// Checks status for a specific permission.
        /// </summary>
        /// <exception cref="System.ArgumentException">Thrown when the permission is not part of the manifest on Android or the plist on iOS.</exception>
        /// <exception cref="System.ArgumentException">Thrown when the permission does not match a supported type.</exception>"
        /// <param name="permission">Permission to request.</param>
        /// <returns>Permission status.</returns>
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        /// <summary>
        /// Request permissions from the user.
        /// </summary>
        /// <exception cref="System.ArgumentException">Thrown when the permission is not part of the manifest on Android or the plist on iOS.</exception>
        /// <exception cref="System.ArgumentException">Thrown when the permission does not match a supported type.</exception>"
        /// <param name="permissions">Permissions to request.</param>
        /// <returns>Dictionary of permissions statuses.</returns>
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);

        /// <summary>
        /// Opens the Application Settings Screen. Good for getting the user to Open Application Settings to change permissions.
        /// </summary>
        /// <returns>True if the Setting Screen was opened, otherwise return false.</returns>
        bool OpenAppSettings();
    }
}
