/*
 * Binds the text of each TextView and Button under a view group whose current text starts with
 * "_key_" to "Text Translate(<text>)" in the owner's binding context. Each pass fills a static
 * list by walking the tree recursively, builds a binding dictionary from the matches, adds it, and
 * then clears the list. The lists are shared by all callers, so translation passes must not run at
 * the same time.
 */
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using System;
using System.Collections.Generic;
using Android.Views;

namespace Home.Droid.Utils
{
    public static class MvxLocaExtension
    {
        /// <summary>
        /// These lists hold views only for the length of one pass; each pass clears its list at the
        /// end.
        /// </summary>
        private static List<TextView> translationViewsTextView = new List<TextView>();
        private static List<Button> translationViewsButton = new List<Button>();

        private const string Key = "_key_";


        public static void TranslateUI(this IMvxBindingContextOwner bindingContextOwner, ViewGroup parent)
        {
            // Button derives from TextView, so the text-view pass also collects buttons.
            bindingContextOwner.TranslateTextView(parent);
            bindingContextOwner.TranslateButtons(parent);
        }

        private static void TranslateTextView(this IMvxBindingContextOwner bindingContextOwner, ViewGroup parent)
        {
            GetAllTextViews(parent);
            Dictionary<object, string> bindInfoIdx = new Dictionary<object, string>();

            foreach (TextView idxView in translationViewsTextView)
            {
                if (!string.IsNullOrEmpty(idxView.Text) && idxView.Text.StartsWith(Key, StringComparison.Ordinal))
                {
                    // Example: a TextView showing "_key_Title" gets the description "Text
                    // Translate(_key_Title)". The prefix match is ordinal and case-sensitive.
                    bindInfoIdx.Add(idxView, "Text Translate(" + idxView.Text + ")");
                }
            }

            bindingContextOwner.AddBindings(bindInfoIdx);
            translationViewsTextView.Clear();
        }

        private static void TranslateButtons(this IMvxBindingContextOwner bindingContextOwner, ViewGroup parent)
        {
            GetAllButtonViews(parent);
            Dictionary<object, string> bindInfoIdx = new Dictionary<object, string>();

            foreach (Button idxView in translationViewsButton)
            {
                if (!string.IsNullOrEmpty(idxView.Text) && idxView.Text.StartsWith(Key, StringComparison.Ordinal))
                {
                    bindInfoIdx.Add(idxView, "Text Translate(" + idxView.Text + ")");
                }
            }

            bindingContextOwner.AddBindings(bindInfoIdx);
            translationViewsButton.Clear();
        }

        private static void GetAllTextViews(ViewGroup parent)
        {
            for (int i = 0; i < parent.ChildCount; i++)
            {
                View childView = parent.GetChildAt(i);
                // A TextView is collected and not searched further. Only view groups that have
                // children are descended into.
                if (childView is TextView)
                    translationViewsTextView.Add((TextView)childView);
                else if (childView is ViewGroup && ((ViewGroup)childView).ChildCount > 0)
                    GetAllTextViews((ViewGroup)childView);
            }
        }

        private static void GetAllButtonViews(ViewGroup parent)
        {
            for (int i = 0; i < parent.ChildCount; i++)
            {
                View childView = parent.GetChildAt(i);
                // This is the same walk as GetAllTextViews, but it collects only Buttons.
                if (childView is Button)
                    translationViewsButton.Add((Button)childView);
                else if (childView is ViewGroup && ((ViewGroup)childView).ChildCount > 0)
                    GetAllButtonViews((ViewGroup)childView);
            }
        }
    }
}
