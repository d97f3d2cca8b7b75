/*
 * Lets a layout or binding name a packaged drawable with a "res:" prefix instead of a path. Such a
 * value is looked up by reflection among the generated drawable ids and set directly on the view.
 * Every other value, including a name with no matching field, goes to the image loader base class.
 */
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using System;
using System.Reflection;

namespace Home.Droid.Controls
{
    [Register("MvxCachedImageView")]
    public class MvxCachedImageView : FFImageLoading.Cross.MvxCachedImageView
    {
        private const string RessourceIdKey = "res:";

        public MvxCachedImageView(Context context) : base(context)
        {
        }

        public MvxCachedImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MvxCachedImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The property is declared with new, so only assignments through this type reach this
        /// setter. An assignment through a reference typed as the base class calls the base setter
        /// directly.
        /// </summary>
        public new string ImagePath
        {
            set
            {
                // The prefix match ignores case and needs at least one character after the prefix,
                // so a bare "res:" goes to the base path. The field lookup itself is
                // case-sensitive: "res:logo" looks for a field named exactly "logo".
                if (!String.IsNullOrEmpty(value) && value.StartsWith(RessourceIdKey, StringComparison.InvariantCultureIgnoreCase) && value.Length > RessourceIdKey.Length)
                {
                    string resName = value.Substring(RessourceIdKey.Length);
                    // GetField returns null for an unknown name; such values go to the base path.
                    FieldInfo fi = typeof(Resource.Drawable).GetField(resName);
                    if (fi == null)
                    {
                        base.ImagePath = value;
                        return;
                    }
                    Int32 resId = (Int32)fi.GetValue(null);
                    // The base ImagePath is not updated on this path, so the getter keeps
                    // returning whatever the base last held.
                    SetImageDrawable(ContextCompat.GetDrawable(Context, resId));
                }
                else
                {
                    base.ImagePath = value;
                }

            }
            get
            {
                return base.ImagePath;
            }
        }
    }
}
