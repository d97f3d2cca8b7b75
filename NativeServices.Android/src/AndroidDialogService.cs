/*
 * Shows a modal alert on the top activity's UI thread and turns the button press into an awaitable
 * result: true for the positive button, false for the optional negative one.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using NativeServices.Abstractions.Services;

namespace NativeServices.Android.Services
{

    public class AndroidDialogService : IDialogService
    {
        public Task<bool> ShowMessage(string title, string message, string positiveButton, string negativeButton = null)
        {
            var tcs = new TaskCompletionSource<bool>();

            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

            activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(activity);

                builder.SetTitle(title);
                builder.SetMessage(message);
                // Back presses and outside taps cannot dismiss the dialog, so the task completes
                // only through a button.
                builder.SetCancelable(false);
                builder.SetPositiveButton(positiveButton, (sender, args) => tcs.TrySetResult(true));
                // With a null or empty label, no negative button is added, and true is the only
                // result.
                if (!string.IsNullOrEmpty(negativeButton))
                {
                    builder.SetNegativeButton(negativeButton, (sender, args) => tcs.TrySetResult(false));
                }

                builder.Show();
            });

            return tcs.Task;
        }
    }
}
