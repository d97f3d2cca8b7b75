/*
 * Shows the device-connection fragment, which scans a QR or Data Matrix code with the camera and
 * hands the decoded text to the view model. OnCreateView inflates the layout, finds its views,
 * translates the UI and binds it. The view model starts a scan through the
 * CreateQRViewAndStartScan interaction, whose Requested event leads to StartMobileBarCodeScan on
 * the UI thread. A processingQR flag stops a second scan from opening while one is awaited, and
 * the camera resolution is chosen by comparing each offered aspect ratio with the display's.
 */
using System;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Home.Core.ViewModels.Gam.Setup;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using static ZXing.Mobile.MobileBarcodeScanningOptions;
using static Android.Support.V4.App.ActivityCompat;
using Android;
using MvvmCross.Droid.Views;
using MvvmCross.Droid.Views.Attributes;
using System.Collections.Generic;
using Android.App;
using ZXing.Mobile;
using Android.Util;
using ZXing;
using static Android.Support.V4.Content.ContextCompat;
using Helper;
using System.Linq;
using Home.Core.ViewModels;
using Home.Droid.Utils;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;

namespace Home.Droid.Views.Gam.Setup
{
	/// <summary>
	/// Shown in the Content container with fade animations for entering, leaving and popping, kept
	/// off the back stack, and allowed to be cached.
	/// </summary>
	[MvxFragmentPresentation(typeof(BlurOverlayViewModel), Resource.Id.Content, false, Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out, Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out, IsCacheableFragment = true)]
    [Register("Connect1View")]
	public class Connect1View : MvxFragment<Connect1ViewModel>
    {
		#region Views

		Button mBtnCreateQRScan;
        Button mBtnCreateQRGenerator;
        Button mBtnManualTilId;
		View mDemoMode;
		ImageView redSquare;
		ImageView qr_code;

		TextView mDescription;

		/// <summary>
		/// Stays true while a scan is awaited; StartMobileBarCodeScan returns early while it is
		/// set, so repeated requests open only one scanner.
		/// </summary>
		bool processingQR = false;

		IMvxInteraction _createQRViewAndStartScan;

		#endregion
		#region Lifecycle

		public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			var view = this.BindingInflate(Resource.Layout.connect1_fragment, null);
			this.Initialise(view);
			this.TranslateUI((ViewGroup)view);
            this.BindView();
			return view;
		}

		void Initialise(View view)
		{
			this.mDemoMode = view.FindViewById(Resource.Id.connect1DemoMode);
			this.mBtnCreateQRScan = view.FindViewById<Button>(Resource.Id.connect1BtnCreateScanView);
            this.mBtnManualTilId = view.FindViewById<Button>(Resource.Id.connectBtnManualConnect);
            this.mBtnCreateQRGenerator = view.FindViewById<Button>(Resource.Id.connect1BtnRequestPermission);
			this.qr_code = view.FindViewById<ImageView>(Resource.Id.qr_code);
			this.redSquare = view.FindViewById<ImageView>(Resource.Id.red_square);
			mDescription = view.FindViewById<TextView>(Resource.Id.connectTextDescription);
		}

		#endregion

		#region Bindings

		void BindView()
		{
			IMvxBindingContextOwner owner = this;
			var bindingSet = owner.CreateBindingSet<Connect1View, Connect1ViewModel>();
			// Binding this property to the view model's interaction runs its setter, which
			// subscribes to the Requested event.
			bindingSet.Bind(this).For(v => v.CreateQRViewAndStartScan).To(vm => vm.CreateQRViewAndStartScan);
			bindingSet.Bind(this.mBtnCreateQRScan).For(v => v.BindClick()).To(vm => vm.ConnectToDeviceCommand);
            bindingSet.Bind(this.mBtnManualTilId).For(v => v.BindClick()).To(vm => vm.ManuallyConnectToDeviceCommand);
			bindingSet.Bind(this.mBtnCreateQRGenerator).For(v => v.BindClick()).To(vm => vm.RequestPermissionAndCreateQRView);
            // Both buttons can be clicked only while QRParseSuccess is true.
            bindingSet.Bind(this.mBtnCreateQRGenerator).For(v => v.Clickable).To(vm => vm.QRParseSuccess);
            bindingSet.Bind(this.mBtnManualTilId).For(v => v.Clickable).To(vm => vm.QRParseSuccess);
            bindingSet.Bind(this.mDescription).To(vm => vm.Description.Value);
			bindingSet.Bind(this.mDemoMode).For(Home.Droid.TargetBindings.MvxViewVisibilityTargetBinding.PropertyName).To(vm => vm.AppState.IsDemoModeActive);
			bindingSet.Bind(this.mDemoMode).For(Home.Droid.TargetBindings.MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);

            bindingSet.Apply();
        }

		/// <summary>
		/// Interaction
		/// </summary>
		public IMvxInteraction CreateQRViewAndStartScan
		{
			get
			{
				return _createQRViewAndStartScan;
			}
			set
			{
				// Unsubscribing from the previous interaction stops a rebinding from leaving the
				// old one still calling the handler. The new value is subscribed without a check,
				// so it must be non-null.
				if (_createQRViewAndStartScan != null)
					_createQRViewAndStartScan.Requested -= createQRViewAndStartScan_Requested;
				_createQRViewAndStartScan = value;
				_createQRViewAndStartScan.Requested += createQRViewAndStartScan_Requested;
			}
		}

		void createQRViewAndStartScan_Requested(object sender, EventArgs 
		e)
		{
			// If the fragment is no longer attached, Activity is null and the request is dropped.
			Activity?.RunOnUiThread(StartMobileBarCodeScan);
		}

		async void StartMobileBarCodeScan()
		{
			if (Activity != null)
			{
				if (processingQR) return;
				processingQR = true;

				// The scanner library is initialised with the application before every scan, ahead
				// of creating the scanner.
				MobileBarcodeScanner.Initialize(Activity.Application);

				var scanner = new ZXing.Mobile.MobileBarcodeScanner();
				var result = await scanner.Scan(MobileBarcodeScanningOptionsForScan);
				// result?.Text passes null to the command when the scan produces no result.
				ViewModel.NewQRResultCommand.Execute(result?.Text);
				// Clearing the flag only after the command has run lets the next request scan
				// again.
				processingQR = false;
			}
		}

		private MobileBarcodeScanningOptions MobileBarcodeScanningOptionsForScan
		{
			get
			{
				// A new options object is built on each read. It looks only for QR and Data Matrix
				// codes, waits 1000 ms before analysing the first frame and 200 ms between frames,
				// and does not auto-rotate.
				MobileBarcodeScanningOptions mobileBarcodeScanningOptions = new MobileBarcodeScanningOptions()
				{
					PossibleFormats = new List<BarcodeFormat>()
					{
						BarcodeFormat.QR_CODE,
						BarcodeFormat.DATA_MATRIX
					},
					InitialDelayBeforeAnalyzingFrames = 1000,
					DelayBetweenAnalyzingFrames = 200,
					DelayBetweenContinuousScans = 200,
					AutoRotate = false,
					CameraResolutionSelector = CameraResolutionSelectorDelegateForScanning
				};

				return mobileBarcodeScanningOptions;
			}
		}

		/// <summary>
		/// Returns the first offered resolution in list order whose width/height ratio is no more
		/// than 0.1 above the display's ratio. If none qualifies it falls back to the first entry,
		/// or null when the list is empty. Example: on a 1920x1080 display (ratio 1.778), 1280x960
		/// gives 1.333 and a difference of -0.44, so it is taken at once.
		/// </summary>
		CameraResolution CameraResolutionSelectorDelegateForScanning(List<CameraResolution> list)
		{
			CameraResolution non16To9 = list.FirstOrDefault();

			Android.Graphics.Point displaySize = new Android.Graphics.Point();
			Activity.WindowManager.DefaultDisplay.GetSize(displaySize);

			float displayAspectRatio = (float)displaySize.X / (float)displaySize.Y;
			foreach (var item in list)
			{
				float itemAspectRatio = (float)item.Width / (float)item.Height;
				// On each pass this logs the display's size and ratio under the ItemAspectRatio
				// tag.
				Log.Debug("ItemAspectRatio", string.Format("Width:{0} Height:{1} Aspect:{2}", displaySize.X, displaySize.Y, displayAspectRatio));
				Log.Debug("Resolution", string.Format("Width:{0} Height:{1} Aspect:{2}", item.Width, item.Height, itemAspectRatio));
				// The difference is signed, so any resolution narrower than the display is
				// accepted, as is one wider by at most 0.1.
				if (itemAspectRatio - displayAspectRatio <= 0.1)
				{
					non16To9 = item;
					Log.Debug("second take", string.Format("Width:{0} Height:{1} Aspect:{2}", item.Width, item.Height, itemAspectRatio));
					break;
				}
			}
			return non16To9;
		}

		#endregion
	}
}
