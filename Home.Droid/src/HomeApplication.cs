/*
 * Tracks whether the app is in the foreground by counting started activities through lifecycle
 * callbacks it registers on itself. When the count goes from zero to one, it publishes a
 * foreground run-state message on the MvvmCross messenger. When the count drops back to zero, it
 * saves device infos and then publishes a background message. Only the started and stopped
 * callbacks do any work.
 */
using System;
using Android.App;
using Android.Runtime;
using Android.Util;
using Home.Core.Models.Messages;
using Home.Core.Services.Interfaces;
using MvvmCross.Plugins.Messenger;

namespace Home.Droid
{
    [Application]
    public class HomeApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Number of activities between OnStart and OnStop. When one screen opens another, the new
        /// activity starts before the old one stops, so the count goes 1, 2, 1 and no transition
        /// fires.
        /// </summary>
        private int count;       
       

        public HomeApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState)
        {           
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState)
        {
        }
        
        public void OnActivityStarted(Activity activity)
        {
            Log.Debug("ApplicationLifecycle", $"OnActivityStarted({activity.GetType().ToString()}), count {this.count}");

            // Checked before incrementing, so only the first started activity triggers the
            // foreground event.
            if (this.count == 0)
            {
                OnEnterForeground();
            }

            ++this.count;
        }

        public void OnActivityStopped(Activity activity)
        {
            // Decremented before checking, so the event fires when the last started activity
            // stops.
            --this.count;

            Log.Debug("ApplicationLifecycle", $"OnActivityStopped({activity.GetType().ToString()}), count {this.count}");

            if (this.count == 0)
            {
                OnEnterBackground();
            }
        }

        private void OnEnterForeground()
        {
            Log.Debug("ApplicationLifecycle", "OnEnterForeground");

            StartServices();
        }

        private void OnEnterBackground()
        {
            Log.Debug("ApplicationLifecycle", "OnEnterBackground");

            // Device infos are saved before the background message is published.
            SaveDevices();
            StopServices();
        }

        private void StartServices()
        {
            // Guarded so that nothing is published while the messenger is not yet registered.
            // SaveDevices and StopServices resolve their services without this check.
            if (MvvmCross.Platform.Mvx.CanResolve<IMvxMessenger>())
            {
                IMvxMessenger messenger = MvvmCross.Platform.Mvx.Resolve<IMvxMessenger>();
                messenger.Publish(new AppRunStateChangedMessage(this, AppRunState.Foreground));
            }
        }

        private void SaveDevices()
        {
            IDeviceInfoCoreService deviceInfoCoreservice = MvvmCross.Platform.Mvx.Resolve<IDeviceInfoCoreService>();

            deviceInfoCoreservice.SaveDeviceInfos();
        }

        private void StopServices()
        {
            IMvxMessenger messenger = MvvmCross.Platform.Mvx.Resolve<IMvxMessenger>();

            messenger.Publish(new AppRunStateChangedMessage(this, AppRunState.Background));
        }
    }
}
