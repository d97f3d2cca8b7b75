/*
 * Adds three animation values to an activity presentation attribute; the presenter reads them when
 * it opens and closes the activity.
 */
using MvvmCross.Droid.Views.Attributes;
using static Android.Resource;

namespace Home.Droid.Presentation
{
    public class AnimatedActivityPresentationAttribute :MvxActivityPresentationAttribute
    {
        public int CallingActivityAnimation;
        public int ShowActivityAnimation;
        public int FinishActivityAnimation;

    }
}
