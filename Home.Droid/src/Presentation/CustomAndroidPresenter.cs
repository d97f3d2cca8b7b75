/*
 * Extends the AppCompat presenter with two attribute types and their show and close actions.
 * Activities tagged with the animated attribute are started by the base ShowActivity and then
 * given custom enter and exit transitions. Closing them runs the base close and then the reverse
 * transition. Activities tagged with the splash attribute are started by the ShowActivity override
 * in this class, which builds the intent itself and turns off the default animation. Closing one
 * finishes every activity in its task affinity. All of these steps act on CurrentActivity, so they
 * depend on a foreground activity being tracked when they run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.App;
using Android.Content;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Views;
using MvvmCross.Droid.Views.Attributes;
using MvvmCross.Platform;
using MvvmCross.Platform.Logging;

namespace Home.Droid.Presentation
{
    public class CustomAndroidPresenter : MvxAppCompatViewPresenter
    {
        public CustomAndroidPresenter(IEnumerable<Assembly> androidViewAssemblies) : base(androidViewAssemblies)
        {
        }

        /// <summary>
        /// Dictionary.Add throws if a type already has an entry, so each custom attribute type can
        /// be registered only once. The base registrations follow the custom ones.
        /// </summary>
        public override void RegisterAttributeTypes()
        {
            //SUPER VERY IMPORTANT: 
            //MUST REFER ANY USING OF Show(...) METHOD WITH CORRECT ATTRIBUTE IMPLEMENTATION 

            AttributeTypesToActionsDictionary.Add(typeof(AnimatedActivityPresentationAttribute),
                                       new MvxPresentationAttributeAction
                                       {
                                           ShowAction = (view, attribute, request) => ShowAnimatedActivity(view, (AnimatedActivityPresentationAttribute)attribute, request),
                                           CloseAction = (viewModel, attribute) => CloseAnimatedActivity(viewModel, (AnimatedActivityPresentationAttribute)attribute)
                                       });
            // Splash views open through the virtual ShowActivity, which reaches the override
            // below. Their close action ignores the attribute and the view model and finishes the
            // whole affinity.
            AttributeTypesToActionsDictionary.Add(typeof(SplashActivityPresentationAttribute),
                                       new MvxPresentationAttributeAction
                                       {
                                           ShowAction = (view, attribute, request) => ShowActivity(view, (MvxActivityPresentationAttribute)attribute, request),
                                           CloseAction = (viewModel, attribute) => CloseSplashActivity(viewModel)
                                       });
            base.RegisterAttributeTypes();
        }

        protected void ShowAnimatedActivity(Type view,
                                            AnimatedActivityPresentationAttribute attribute,
                                            MvxViewModelRequest request)
        {
            // The base keyword calls the inherited ShowActivity directly, so the override below
            // does not run for animated views.
            base.ShowActivity(view, attribute, request);
            // Runs right after the start request while CurrentActivity is still the caller: the
            // new activity enters with ShowActivityAnimation and the caller exits with
            // CallingActivityAnimation.
            CurrentActivity.OverridePendingTransition(attribute.ShowActivityAnimation, attribute.CallingActivityAnimation);
        }

        protected bool CloseAnimatedActivity(IMvxViewModel viewModel, AnimatedActivityPresentationAttribute attribute) {
            // The base close result is returned unchanged, and the transition is applied whatever
            // that result is.
            var result = base.CloseActivity(viewModel, attribute);
            // Here the revealed activity enters with CallingActivityAnimation and the closing one
            // leaves with FinishActivityAnimation.
            CurrentActivity.OverridePendingTransition(attribute.CallingActivityAnimation, attribute.FinishActivityAnimation);
            return result;
        }

        protected bool CloseSplashActivity(IMvxViewModel viewModel) {
            // Finishes the current activity and the activities below it in the task that share its
            // affinity, and reports success unconditionally.
            CurrentActivity.FinishAffinity();
            return true;
        }

        /// <summary>
        /// Builds the intent from the request, merges in any extras from the attribute and starts
        /// it from the current activity. It passes a transition options bundle when one is
        /// produced.
        /// </summary>
        protected override void ShowActivity(Type view, MvxActivityPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var intent = CreateIntentForRequest(request);
            if (attribute.Extras != null)
            {
                intent.PutExtras(attribute.Extras);
            }

            // fix from https://github.com/MvvmCross/MvvmCross/pull/1247
            intent.AddFlags(ActivityFlags.NoAnimation);

            // The intent is built before this check, so with no current activity the call only
            // logs a warning and starts nothing.
            var activity = CurrentActivity;
            if (activity == null)
            {
                Mvx.Resolve<IMvxLog>().Warn("ShowActivity called but no current Activity found");
                return;
            }

            // A null result means no transition options, and the activity is started with the
            // plain intent.
            var options = CreateActivityTransitionOptions(intent, attribute);
            if (options != null)
                activity.StartActivity(intent, options.ToBundle());
            else
                activity.StartActivity(intent);
        }
    }
}
