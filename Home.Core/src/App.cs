/*
 * Sets up the app's dependency container at startup, creates the BLE product manager, and reacts
 * to app run-state changes by disconnecting or re-checking the connected device. Initialize
 * registers services first, then subscribes to the messenger, then sets the splash view model as
 * start, so the messenger and services must exist before subscribeObservers resolves them. When
 * the app goes to the background, the device is disconnected after a delay. When it returns, that
 * delay is cancelled if the link survived, and a DisconnectMessage is published if it did not.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using ComLib;
using Home.Core.Models;
using Home.Core.Models.Messages;
using Home.Core.Services;
using Home.Core.Services.Interfaces;
using Home.Core.ViewModels;
using Helper.Extensions;
using Helper.Interfaces;
using Helper.Models;
using Helper.Models.Localisation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Platform.IoC;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;
using NativeServices.Abstractions.Services;
using PCLCrypto;

namespace Home.Core
{
    public class App : MvxApplication
    {
        /// <summary>
        /// Delay passed to Disconnect when the app resigns. Returning to the foreground within it
        /// lets CancelDelayedDisconnect keep the link.
        /// </summary>
        private const int DISCONNECT_DELAY_MILLIS = 10000;
        /// <summary>
        /// Kept in a field because MvvmCross messenger subscriptions are held weakly by default and
        /// end once their token is collected.
        /// </summary>
        private MvxSubscriptionToken appStateObserverToken;

        public override void Initialize()
        {
            registerServices();
            subscribeObservers();
            RegisterNavigationServiceAppStart<SplashViewModel>();
        }

        private void registerServices()
        {
            // Registers every creatable type ending in Helper from the assembly that holds
            // IRequestHelper as a lazy singleton under its interfaces. The next line does the same
            // for types ending in Service in this assembly.
            CreatableTypes(typeof(IRequestHelper).GetTypeInfo().Assembly).EndingWith("Helper").AsInterfaces().RegisterAsLazySingleton();
            CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton();

            Mvx.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
            Mvx.ConstructAndRegisterSingleton<ILocaStringCache, LocaStringsCache>();

            // Must follow the registrations above, since resolving this service depends on them.
            Mvx.Resolve<IDeviceInfoCoreService>().LoadDeviceInfos();

            Mvx.RegisterSingleton<IAnalyticsService>(new AnalyticsService(Mvx.Resolve<ISettingsStoreService>()));

            initAndRegisterBle();
        }

        private void initAndRegisterBle()
        {
            try
            {
                BleProductManagerFactory.Init(Mvx.Resolve<ICentral>());
            }
            catch (Exception ex)
            {
                // If BLE setup throws, the app switches to simulation and still creates a product
                // manager below.
                BleProductManagerFactory.IsSimulation = true;
                Console.WriteLine(ex);
            }

            Mvx.RegisterSingleton<IBleProductManager>(BleProductManagerFactory.Create(GenerateUnlockSecret(BleProductManagerFactory.Salt)));
        }

        /// <summary>
        /// Encrypts a fixed secret with AES-CBC, using the salt as the IV, and returns the
        /// ciphertext as the unlock secret.
        /// </summary>
        private byte[] GenerateUnlockSecret(byte[] salt)
        {
            // Placeholder key material; the real values are supplied separately.
            var AES_KEY = new byte[32];
            var SECRET = new byte[32];
            var key = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbc).CreateSymmetricKey(AES_KEY);
            return WinRTCrypto.CryptographicEngine.Encrypt(key, SECRET, salt);
        }

        protected void subscribeObservers()
        {
            var hub = Mvx.Resolve<IMvxMessenger>();
            appStateObserverToken = hub.Subscribe<AppRunStateChangedMessage>(appStateChanged);
        }

        private async void appStateChanged(AppRunStateChangedMessage message)
        {
            var gebDeviceService = Mvx.Resolve<IWeltaviaDeviceCoreService>();

            if (message.RunState == AppRunState.WillResignActive)
            {
                await willResignActive(message, gebDeviceService);
            }
            else if (message.RunState == AppRunState.WillEnterForeground)
            {
                willEnterForeground(message, gebDeviceService);
            }
        }

        private async Task willResignActive(AppRunStateChangedMessage message, IWeltaviaDeviceCoreService gebDeviceService)
        {
            if (gebDeviceService.IsConnected)
            {
                // Awaited so that OnFinishedHandler runs only after the disconnect call returns.
                await gebDeviceService?.Disconnect(DISCONNECT_DELAY_MILLIS);
            }

            if (message.OnFinishedHandler != null)
            {
                message.OnFinishedHandler();
            }
        }

        private void willEnterForeground(AppRunStateChangedMessage message, IWeltaviaDeviceCoreService gebDeviceService)
        {
            if (message.OnFinishedHandler != null)
            {
                message.OnFinishedHandler();
            }

            if (gebDeviceService != null)
            {
                if (!gebDeviceService.IsConnected)
                {
                    // Lets views subscribed to DisconnectMessage, such as BaseConnectedViewModel,
                    // re-check the connection and then warn or close.
                    Mvx.Resolve<IMvxMessenger>()?.Publish(new DisconnectMessage(this));
                }
                else
                {
                    gebDeviceService.CancelDelayedDisconnect();
                }
            }
        }

    }
}
