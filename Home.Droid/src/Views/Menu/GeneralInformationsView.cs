/*
 * Shows three HTML texts (imprint, legal and privacy) in a WebView, chosen with a radio group
 * whose button tags hold 0, 1 or 2. Choosing the privacy text sets IsAnalyticsOptionVisible, which
 * reveals the bound analytics switch. The header, close button and demo-mode banner are bound to
 * the view model. Links tapped inside the HTML are not opened in place but handed to other apps as
 * intents.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platform.WeakSubscription;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Views.Attributes;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Webkit;
using static Android.Widget.RadioGroup;
using Android.Net;
using Home.Core.ViewModels.Menu;
using Home.Droid.Presentation;
using Home.Droid.TargetBindings;
using Home.Droid.Utils;
using Switch = Android.Widget.Switch;
using Java.Lang;

namespace Home.Droid.Views.Menu
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    [AnimatedActivityPresentation(CallingActivityAnimation = Resource.Animator.fragment_fade_in, ShowActivityAnimation = Resource.Animator.fragment_slide_exit, FinishActivityAnimation = Resource.Animator.fragment_fade_out)]
    public class GeneralInformationsView : MvxAppCompatActivity<GeneralInformationsViewModel>
    {
        AppCompatImageButton closeButton;
        TextView headline;
        RadioGroup radioGroup;
        WebView webview;
        View layoutAdContainer;
        View layoutAnalyzingContent;
        Switch switchAnalyticsValue;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.GeneralInformationsView);

            var mainView = FindViewById<ViewGroup>(Android.Resource.Id.Content);
            this.TranslateUI(mainView);

            InitView();
            BindView();

            // Links in the loaded HTML go through CustomWebViewClient, which starts other apps for
            // them.
            webview.SetWebViewClient(new CustomWebViewClient(this, ViewModel));
            webview.Settings.JavaScriptEnabled = true;
            // Imprint is loaded directly because it matches the first radio button, which
            // AttachRadioButtonEvents checks; the content is loaded with the "text/html" MIME type.
            webview.LoadData(ViewModel.ImprintStringContent, @"text/html", null);   

            // This runs last, so the WebView and the bindings already exist when the first button
            // is checked and its handler loads content.
            AttachRadioButtonEvents();
        }

        void InitView()
        {
            headline = FindViewById<TextView>(Resource.Id.textview_headline);

            //close
            closeButton = FindViewById<AppCompatImageButton>(Resource.Id.button_close);
            // The close button is made visible in code, whatever the layout sets for it.
            closeButton.Visibility = ViewStates.Visible;

            //radioButton content
            radioGroup = FindViewById<RadioGroup>(Resource.Id.radiogroup_generalinformation_content);

            //webview
            webview = FindViewById<WebView>(Resource.Id.webview_content);

            //demoMode ad
            layoutAdContainer = FindViewById(Resource.Id.layout_ad_container);

            //fb/google analytics
            layoutAnalyzingContent = FindViewById(Resource.Id.layout_analyzing_content);
            switchAnalyticsValue = FindViewById<Switch>(Resource.Id.switch_analytics_value);
        }

        void BindView()
        {
            var set = this.CreateBindingSet<GeneralInformationsView, GeneralInformationsViewModel>();

            //headline
            set.Bind(headline).To(vm => vm.Loca[StaticStringContent.GeneralInformationsHeadlineKey].Value);

            //close
            set.Bind(closeButton).For("Click").To(vm => vm.CloseCommand);

            //adBanner
            set.Bind(layoutAdContainer).For(v => v.Visibility).To(vm => vm.AppState.IsDemoModeActive);
            set.Bind(layoutAdContainer).For(MvxViewBackgroundTargetBinding.PropertyName).To(vm => vm.Colors.DemoModeColor);

            //fb/google analytics
            set.Bind(layoutAnalyzingContent).For(v => v.Visibility).To(vm => vm.IsAnalyticsOptionVisible);
            // The switch is bound to IsAnalyticsActive. Its surrounding layout is shown only while
            // IsAnalyticsOptionVisible is true, which CheckCurrentTag sets.
            set.Bind(switchAnalyticsValue).To(vm => vm.IsAnalyticsActive);

            set.Apply();
        }

        void AttachRadioButtonEvents()
        {
            // Every child of the group is cast to RadioButton, so any other child type throws
            // InvalidCastException.
            for (int i = 0; i < radioGroup.ChildCount; i++)
            {
                var rb = (RadioButton)radioGroup.GetChildAt(i);
                rb.CheckedChange += Radio_OnCheckedChanged;

                // The handler is already attached when this button is checked, so it fires and
                // runs CheckCurrentTag for this button's tag.
                if (i == 0)
                {
                    rb.Checked = true;
                }
            }
        }

        /// <summary>
        /// The tag is parsed with Java's Integer.ValueOf, so a non-numeric tag throws
        /// NumberFormatException. A number other than 0, 1 or 2 leaves both the page and the
        /// analytics option as they were. For example, tag "2" loads the privacy text and shows the
        /// analytics layout, while "0" or "1" hides it again.
        /// </summary>
        void CheckCurrentTag(string tag)
        {
            switch (Integer.ValueOf(tag).IntValue())
            {
                case 0:
                    ViewModel.IsAnalyticsOptionVisible = false;
                    webview.LoadData(ViewModel.ImprintStringContent, @"text/html", null);
                break;
                case 1:
                    ViewModel.IsAnalyticsOptionVisible = false;
                    webview.LoadData(ViewModel.LegalStringContent, @"text/html", null);
                break;
                case 2:
                    ViewModel.IsAnalyticsOptionVisible = true;
                    webview.LoadData(ViewModel.PrivacyStringContent, @"text/html", null);
                break;
            }
        }

        void Radio_OnCheckedChanged(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            // CheckedChange also fires for the button that loses its check; only the newly checked
            // one loads content.
            if (e.IsChecked)
            {
                var currRadioButton = (RadioButton) sender;
                // Every radio button needs a Tag, or this line throws.
                CheckCurrentTag(currRadioButton.Tag.ToString());
            }
        }

        class CustomWebViewClient : WebViewClient
        {
            Activity mActivity;
            GeneralInformationsViewModel viewModel;

            public CustomWebViewClient(Activity activity, GeneralInformationsViewModel viewModel)
            {
                mActivity = activity;
                this.viewModel = viewModel;
            }

            /// <summary>
            /// API 24 and later call this request overload, and older versions call the string
            /// overload. The SDK check in each makes only one of them act, and a false result lets
            /// the WebView load the URL itself.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest url)
            {
                return ((int) Build.VERSION.SdkInt) >= 24 && HandleAction(view, url.Url.ToString());
            }

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                return ((int) Build.VERSION.SdkInt < 24) && HandleAction(view, url);
            }

            bool HandleAction(WebView view, string url)
            {
                Intent intent = null;

                // Any URL containing "http" anywhere, https included, opens with ACTION_VIEW. A
                // mailto link becomes an ACTION_SEND email whose recipient is the text after
                // "mailto:", and anything else is also tried with ACTION_VIEW.
                if(url.Contains("http"))
                {
                    intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                }
                else if(url.Contains("mailto:"))
                {
                    intent = new Intent(Intent.ActionSend);

                    var email = url.Replace("mailto:", "");
                    intent.PutExtra(Intent.ExtraEmail, new[] { email });
                    intent.SetType("message/rfc822");
                }
                else
                {
                    intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
				}

                if (intent != null)
                {
                    // StartActivity throws ActivityNotFoundException if no installed app handles
                    // the intent.
                    mActivity.StartActivity(intent);
				}

                // Returning true stops the WebView from navigating to the link itself.
                return true;
            }
        }
    }
}
