/*
 * A portrait, single-task splash activity with a circular progress bar bound to the view model's
 * Progress. It starts the sync-and-load command when it is created. Its splash attribute makes the
 * presenter close it by finishing its whole task affinity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Home.Core.ViewModels;
using Home.Droid.Presentation;
using Home.Droid.UIElements;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platform;
using NativeServices.Abstractions.Services;
using NativeServices.Android.Services;

namespace Home.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait,
          LaunchMode = LaunchMode.SingleTask,
          Theme = "@style/MyTheme.Base")]
    [SplashActivityPresentation] //ATTENTION: Must refer any using of Show(..) method with right MvxActivityPresentationAttribute
    public class SplashView : MvxAppCompatActivity<SplashViewModel>
    {
        private CircularProgressBar progressBar; //DataBinding referenced via MvxCross. Do not remove!
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.SplashView);
            InitView();
            // Runs after the view lookup, because the setters write to the found progress bar.
            AdaptLayout();
            InitBindings();

            // The command is started without being awaited, so OnCreate returns while it runs.
            ViewModel.SyncAndLoadNextScreenCommand.ExecuteAsync();
        }

        private void InitView()
        {
            progressBar = (CircularProgressBar)FindViewById(Resource.Id.splashProgressBar);
        }

        private void InitBindings()
        {
            var bindingSet = this.CreateBindingSet<SplashView, SplashViewModel>();
            // Binds to the view model's Progress by name, and each update triggers a repaint
            // through the property setter.
            bindingSet.Bind(progressBar).For(p => p.Progress).To("Progress");
            bindingSet.Apply();
        }

        private void AdaptLayout() {
            // The width setters take dp, so each of these becomes 4 dp converted to pixels, with a
            // refresh after every assignment.
            progressBar.ProgressLineWidth = 4;
            progressBar.RingLineWidth = 4;
            progressBar.PaddingLineWidth = 4;
        }

        #pragma warning disable 
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwards the result to the Android permission service, whose cast throws if a
            // different implementation is registered.
            AndroidPermissionService permissionService = (AndroidPermissionService)Mvx.Resolve<IPermissionService>();
            permissionService.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
