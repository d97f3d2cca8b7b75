/*
 * Marker attribute with no members; the presenter maps it to plain showing and an
 * affinity-finishing close.
 */
using Android.App;
using Android.Content.PM;
using MvvmCross.Droid.Views.Attributes;
using static Android.Resource;

namespace Home.Droid.Presentation
{
    public class SplashActivityPresentationAttribute : MvxActivityPresentationAttribute
    {

    }
}
