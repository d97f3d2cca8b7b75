/*
 * Declares the portrait-only launcher activity, which shows the SplashScreen layout as an
 * MvvmCross splash screen.
 */
using Android.App;
using Android.Content.PM;
using MvvmCross.Droid.Views;

namespace Home.Droid
{
	[Activity(
            MainLauncher = true,
            Icon = "@mipmap/icon",
            RoundIcon = "@mipmap/icon_round",
            Theme = "@style/Theme.LaunchScreen",
			ScreenOrientation = ScreenOrientation.Portrait)]
	public class LaunchScreen : MvxSplashScreenActivity
    {
        /// <summary>
        /// The base class receives the layout resource to show.
        /// </summary>
        public LaunchScreen()
            : base(Resource.Layout.SplashScreen)
		{
		}
	}
}
