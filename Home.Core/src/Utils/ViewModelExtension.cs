/*
 * Extension methods on MvxViewModel that check or request the Bluetooth, location, storage and
 * camera runtime permissions. Each request method builds two local dialog callbacks from localized
 * strings: a rationale message, and a denial message whose settings choice opens the app settings.
 * It then hands both callbacks to the shared private RequestPermission. That method checks the
 * current status, shows the rationale if the platform asks for it, requests the permission, and
 * may retry once before showing the denial dialog. The retry state is one static counter shared by
 * every permission type and every caller.
 */
using System;
using System.Threading.Tasks;
using Helper.Models.Localisation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using NativeServices.Abstractions.Models;
using NativeServices.Abstractions.Services;

namespace Home.Core.Utils
{
    public static class ViewModelExtension
    {
        /// <summary>
        /// Only checks and never requests. Any status other than Granted, including Restricted,
        /// gives false.
        /// </summary>
        public static async Task<bool> HasBluetoothPermission(this MvxViewModel viewModel,
                                                              IPermissionService permissionService)
        {
            return await permissionService.CheckPermissionStatusAsync(Permission.Bluetooth) == PermissionStatus.Granted;
        }

        /// <summary>
        /// Not async: the task from RequestPermission is returned directly rather than awaited, so
        /// callers get the same result.
        /// </summary>
        public static Task<bool> RequestLocationPermission(this MvxViewModel viewModel,
                                                           IDeviceService deviceService,
                                                           IPermissionService permissionService,
                                                           IDialogService dialogService,
                                                           ILocaStringCache Loca,
                                                           bool retryRequest)
        {
            // Awaited by RequestPermission before the system prompt, so the explanation is
            // dismissed before the platform dialog appears.
            Task ShowRationalMessageAsync() => dialogService.ShowMessage(Loca[LocaKeys._key_permission_missing].Value,
                                                                         Loca[LocaKeys._key_location_permission_explanation].Value,
                                                                         Loca[LocaKeys._key_button_ok].Value);

            // The continuation opens the app settings when the dialog task yields true. It may run
            // on a thread-pool thread, so OpenAppSettings is posted through the MvvmCross
            // main-thread dispatcher.
            Task ShowPermissionDeniedAsync() =>
                dialogService
                    .ShowMessage(Loca[LocaKeys._key_permission_denied].Value,
                                 Loca[LocaKeys._key_location_permission_denied].Value,
                                 Loca[LocaKeys._key_button_settings].Value,
                                 Loca[LocaKeys._key_button_ok].Value)
                    .ContinueWith((t) =>
                                  {
                                      // If the dialog task faulted, reading Result throws, the
                                      // continuation task faults, and RequestPermission's catch
                                      // turns that into false.
                                      if (t.Result)
                                          Mvx.Resolve<MvvmCross.Platform.Core.IMvxMainThreadDispatcher>()
                                             .RequestMainThreadAction(() => permissionService.OpenAppSettings(),
                                                                      true);
                                  });

            // With retryRequest true, a plain denial leads to one more system request before this
            // denial dialog is shown.
            return RequestPermission(Permission.Location,
                                     permissionService,
                                     ShowRationalMessageAsync,
                                     ShowPermissionDeniedAsync,
                                     retryRequest);
        }

        /// <summary>
        /// Same flow as the location request, but for the storage permission and its
        /// storage-specific texts.
        /// </summary>
        public static async Task<bool>
            RequestStoragePermission(this MvxViewModel viewModel,
                                     IPermissionService permissionService,
                                     IDialogService dialogService,
                                     ILocaStringCache Loca,
                                     bool retryRequest)
        {
            Task ShowRationalMessageAsync() => dialogService.ShowMessage(Loca[LocaKeys._key_permission_missing].Value,
                                                                         Loca[LocaKeys._key_storage_permission_explanation].Value,
                                                                         Loca[LocaKeys._key_button_ok].Value);

            Task ShowPermissionDeniedAsync() =>
                dialogService
                    .ShowMessage(Loca[LocaKeys._key_permission_denied].Value,
                                 Loca[LocaKeys._key_storage_permission_denied].Value,
                                 Loca[LocaKeys._key_button_settings].Value,
                                 Loca[LocaKeys._key_button_ok].Value)
                    .ContinueWith((t) =>
                                  {
                                      if (t.Result)
                                          Mvx.Resolve<MvvmCross.Platform.Core.IMvxMainThreadDispatcher>()
                                             .RequestMainThreadAction(() => permissionService.OpenAppSettings(),
                                                                      true);
                                  });

            return await RequestPermission(Permission.Storage,
                                           permissionService,
                                           ShowRationalMessageAsync,
                                           ShowPermissionDeniedAsync,
                                           retryRequest);
        }

        /// <summary>
        /// Same flow as the location request, but for the camera permission and its camera-specific
        /// texts.
        /// </summary>
        public static async Task<bool> RequestCameraPermission(this MvxViewModel viewModel,
                                                               IPermissionService permissionService,
                                                               IDialogService dialogService,
                                                               ILocaStringCache Loca,
                                                               bool retryRequest)
        {
            Task ShowRationalMessageAsync() => dialogService.ShowMessage(Loca[LocaKeys._key_permission_missing].Value,
                                                                         Loca[LocaKeys._key_camera_permission_explanation].Value,
                                                                         Loca[LocaKeys._key_button_ok].Value);

            Task ShowPermissionDeniedAsync() =>
                dialogService
                    .ShowMessage(Loca[LocaKeys._key_permission_denied].Value,
                                 Loca[LocaKeys._key_camera_permission_denied].Value,
                                 Loca[LocaKeys._key_button_settings].Value,
                                 Loca[LocaKeys._key_button_ok].Value)
                    .ContinueWith((t) =>
                                  {
                                      if (t.Result)
                                          Mvx.Resolve<MvvmCross.Platform.Core.IMvxMainThreadDispatcher>()
                                             .RequestMainThreadAction(() => permissionService.OpenAppSettings(),
                                                                      true);
                                  });

            return await RequestPermission(Permission.Camera,
                                           permissionService,
                                           ShowRationalMessageAsync,
                                           ShowPermissionDeniedAsync,
                                           retryRequest);
        }

        /// <summary>
        /// Counts retries already made. It is static, so concurrent requests for different
        /// permissions read and change the same value. It returns to 0 on a grant or when the
        /// denial dialog is shown.
        /// </summary>
        private static int permissionRetryCounter;
        /// <summary>
        /// Allows at most one extra request. The first denial finds the counter at 0, raises it to
        /// 1 and recurses. A second denial finds 1, resets it and shows the denial dialog.
        /// </summary>
        private const  int RETRY_COUNT = 1;

        /// <summary>
        ///     Check the status of the permission and request it if not allowed.
        /// </summary>
        /// <param name="permission">The permission to be checked and requested.</param>
        /// <param name="showRationalMessageAsync">show Rational Message async</param>
        /// <param name="showPermissionDeniedAsync">show Permission Denied Async</param>
        /// <returns>True if the permission is allowed or has been allowed after the request, otherwise false.</returns>
        private static async Task<bool> RequestPermission(Permission        permission,
                                                          IPermissionService permissionService,
                                                          Func<Task>        showRationalMessageAsync,
                                                          Func<Task>        showPermissionDeniedAsync,
                                                          bool              retryRequest = true)
        {
            // Stays false unless a Granted status is reached. The catch below keeps it false on
            // any exception.
            var isPermissionAllowed = false;

            try
            {
                // An already-granted permission skips the rationale and the system request and
                // goes straight to the success branch.
                var permissionState = await permissionService.CheckPermissionStatusAsync(permission);
                if (permissionState != PermissionStatus.Granted)
                {
                    var needShowRationalMessageAsync =
                        await permissionService.ShouldShowRequestPermissionRationaleAsync(permission);
                    // A null callback makes the awaited expression null, so the await throws and
                    // the catch returns false.
                    if (needShowRationalMessageAsync)
                        await (showRationalMessageAsync?.Invoke());

                    // Only one permission is requested, so the result dictionary is looked up by
                    // that single key.
                    var permResult =
                        await permissionService.RequestPermissionsAsync(new[] {permission});

                    // If the platform omits the permission from the result, the status from before
                    // the request is judged below.
                    if (permResult.ContainsKey(permission))
                    {
                        permissionState = permResult[permission];
                    }
                }

                // Checks the outcome in a fixed order: granted, restricted, give up, then retry.
                // The Restricted branch returns false and leaves the counter as it is, so a
                // counter of 1 carries over to the next call.
                if (permissionState == PermissionStatus.Granted)
                {
                    permissionRetryCounter = 0;
                    isPermissionAllowed    = true;
                }
                else if (permissionState == PermissionStatus.Restricted)
                {
                    // OK restricted the user can request it by him self.
                }
                else if (retryRequest == false ||
                         permissionRetryCounter == RETRY_COUNT)
                {
                    // The counter is reset before the dialog so the next call starts with a full
                    // retry allowance, even if the dialog throws.
                    permissionRetryCounter = 0;
                    await (showPermissionDeniedAsync?.Invoke());
                }
                else
                {
                    permissionRetryCounter++;
                    // The recursive call omits retryRequest, so it uses the default true. Because
                    // the counter is now 1, a second denial ends in the denial dialog rather than
                    // further recursion.
                    isPermissionAllowed = await RequestPermission(permission,
                                                                  permissionService,
                                                                  showRationalMessageAsync,
                                                                  showPermissionDeniedAsync);
                }
            }
            catch (Exception)
            {
                // nothing - permission allowed is negative
            }

            // True only on a grant. Every other result, or an exception, gives false.
            return isPermissionAllowed;
        }
    }
}
