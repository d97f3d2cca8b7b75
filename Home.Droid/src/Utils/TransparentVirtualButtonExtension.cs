/*
 * Defines two small Java-backed listeners. EditTextActionListener handles the Done action: it
 * hides the soft keyboard, clears focus from the edited view and moves focus to the view passed as
 * focus stealer. PreventClicktroughTouchListener consumes every touch, so views underneath receive
 * none.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Home.Droid.Utils
{
    public class EditTextActionListener : Java.Lang.Object, TextView.IOnEditorActionListener
    {
        private Activity activity;
        private TextView tv;

        public EditTextActionListener(Activity activity, TextView focusStealer)
        {
            this.activity = activity;
            this.tv = focusStealer;
        }

        public bool OnEditorAction(TextView v, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
        {
            if (actionId == Android.Views.InputMethods.ImeAction.Done)
            {
                Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)this.activity.GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(this.activity?.CurrentFocus?.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
                v.ClearFocus();
                this.tv.RequestFocus();
            }
            // Returns true for every action, so actions other than Done are also reported as
            // handled.
            return true;
        }
    }

    public class PreventClicktroughTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public bool OnTouch(View v, MotionEvent e)
        {
            return true;
        }
    }

}
