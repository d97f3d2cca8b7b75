/*
 * Configures MvvmCross startup for the Android app. It names the core App, the debug tracer and a
 * custom view presenter, and adds tint, background and special-progress targets to the binding
 * registry. During first-chance initialization it first passes a byte array to KeyManager.Unlock,
 * then registers platform services as IoC singletons, and only then runs the base initialization.
 * Because of that order, later startup stages can resolve these services.
 */
using System;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platform.Platform;
using MvvmCross.Droid.Views;
using Android.Content;
using Android.Widget;
using MvvmCross.Core.ViewModels;
using MvvmCross.Binding.Bindings.Target.Construction;
using Home.Droid.TargetBindings;
using Talralor.BleLibrary.Android;
using MvvmCross.Binding.Bindings.Target;
using NativeServices.Abstractions.Services;
using NativeServices.Android.Services;
using Android.Views;
using MvvmCross.Plugins.File;
using MvvmCross.Platform;
using Talralor.BleLibrary.Local;
using Home.Droid.Controls;
using Home.Droid.Presentation;
using Home.Core;
using System.Linq;
using MvvmCross.Plugins.Messenger;

namespace Home.Droid
{
    public class Setup : MvxAppCompatSetup
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
        }

        protected override IMvxApplication CreateApp()
        {
            return new App();
        }

        protected override IMvxTrace CreateDebugTrace()
        {
            return new DebugTrace();
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            // The presenter receives the view assemblies that the base setup exposes.
            return new CustomAndroidPresenter(AndroidViewAssemblies);
        }

        protected override void InitializeFirstChance()
        {
            // Unlocking and service registration run before base.InitializeFirstChance, so
            // whatever the base step starts can already use the unlocked library and resolve these
            // singletons.
            UnlockKeys();
            RegisterServices();
            base.InitializeFirstChance();
        }

        void UnlockKeys()
        {
            const string UNLOCK_CODE = "055a3f77cfcb4c0498d022d17030e2b8b21e7a5dae044944b71bfff55fbbd7c2 " +
                                        "ed0a653be6e54fc2a2f2c04ef30a24fa0907310a0f0b4ec98c1fcb7afe3baaf1 " +
                                        "27839320ade540eeafc510cb31b37c47b6a19a400f9a4d698b8e03c0f3ba31e0 " +
                                        "5565210b8f3941179230a4d76054a517dcf55f8e285948839b01cbb7854c813b";

            var unlockBytes = UNLOCK_CODE.Split(' ').Select(c => Convert.ToByte(c, 16)).ToArray();

            KeyManager.Unlock(unlockBytes);
        }

        private void RegisterServices()
        {
            // The file store is rooted at ApplicationSpecificFilePath, so its files live in the
            // app's external Downloads folder.
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxIoFileStoreBase(true, ApplicationSpecificFilePath));
            Mvx.RegisterSingleton<IAppService>(new AndroidAppService());
            Mvx.RegisterSingleton<IDeviceService>(new AndroidDeviceService());
            // Without an explicit type argument, the registration key is the declared return type
            // of CentralFactory.GetCentral.
            Mvx.RegisterSingleton(CentralFactory.GetCentral());
            Mvx.RegisterSingleton<IPermissionService>(new AndroidPermissionService());
            Mvx.RegisterSingleton<ISettingsStoreService>(new AndroidSettingsStoreService());
            // Unlike the others, the dialog service is built on its first resolve, so its
            // constructor dependencies are taken from the container at that time.
            Mvx.LazyConstructAndRegisterSingleton<IDialogService, AndroidDialogService>();
        }

        /// <summary>
        /// Computed from the application context on each read, giving the app-specific Downloads
        /// directory on external storage.
        /// </summary>
        string ApplicationSpecificFilePath
        {
            get
            {
                return ApplicationContext.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
            }
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            // Base factories are registered first, then each custom factory pairs a binding
            // property name with the widget type it applies to.
            base.FillTargetFactories(registry);

            // Progress bar
            registry.RegisterFactory(new MvxCustomBindingFactory<ProgressBar>
                    (ProgressTintColorTargetBinding.PropertyName, progress => new ProgressTintColorTargetBinding(progress)));

            // Image view
            registry.RegisterFactory(new MvxCustomBindingFactory<ImageView>
                    (ImageTintColorTargetBinding.PropertyName, image => new ImageTintColorTargetBinding(image)));

            // SeekBar TintColor
            registry.RegisterFactory(new MvxCustomBindingFactory<SeekBar>
                    (SeekBarThumbTintColorTargetBinding.PropertyName, seek => new SeekBarThumbTintColorTargetBinding(seek)));

            // View background
            registry.RegisterFactory(new MvxCustomBindingFactory<View>
                    (MvxViewBackgroundTargetBinding.PropertyName, view => new MvxViewBackgroundTargetBinding(view)));

            // SeekBar using properties from CustomSeekBar class
            registry.RegisterFactory(new MvxCustomBindingFactory<CustomSeekBar>
                    (SeekBarSpecialProgressTargetBinding.PropertyName, seek => new SeekBarSpecialProgressTargetBinding(seek)));
        }
    }
}
