/*
 * A FrameLayout that clips itself and its children to a rounded rectangle, which becomes a circle
 * under the default radius of half the width. Draw renders the normal content into an offscreen
 * ARGB bitmap. It then erases the area outside the rounded rectangle with a cached Alpha8 mask
 * drawn in Clear mode, and copies the result onto the real canvas. The mask is created lazily on
 * the first draw.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Home.Droid.UIElements
{
    public class CircleLayout : FrameLayout
    {
        /// <summary>
        /// Built once from the size of the first canvas and reused on every later draw.
        /// </summary>
        Bitmap _finalMask;
        Paint _paint;
        Paint _maskPaint;

        public CircleLayout(Context context) : base(context)
        {
            Init(context, null, 0);
        }

        public CircleLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context, attrs, 0);
        }

        public CircleLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(context, attrs, defStyle);
        }

        void Init(Context context, Android.Util.IAttributeSet attrs, int defStyle)
        {
            _paint = new Paint(PaintFlags.AntiAlias);
            _maskPaint = new Paint(PaintFlags.AntiAlias | PaintFlags.FilterBitmap);
            _maskPaint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Clear));
            // ViewGroups skip their own drawing by default. Clearing that flag makes the Draw
            // override run.
            SetWillNotDraw(false);
        }

        public override void Draw(Canvas canvas)
        {
            // A fresh bitmap the size of the target canvas is allocated on every draw.
            Bitmap offscreenBitmap = Bitmap.CreateBitmap(
                canvas.Width, canvas.Height, Bitmap.Config.Argb8888);
            Canvas offscreenCanvas = new Canvas(offscreenBitmap);
            base.Draw(offscreenCanvas);
            if (_finalMask == null)
            {
                _finalMask = CreateMask(canvas.Width, canvas.Height);
            }
            // The mask is opaque only outside the rounded rectangle, so drawing it with Clear
            // erases just those corners of the offscreen image.
            offscreenCanvas.DrawBitmap(_finalMask, 0f, 0f, _maskPaint);
            canvas.DrawBitmap(offscreenBitmap, 0f, 0f, _paint);
        }

        Bitmap CreateMask(int width, int height)
        {
            // The mask is first filled fully opaque and then has the rounded rectangle punched out
            // with Clear.
            var mask = Bitmap.CreateBitmap(width, height, Bitmap.Config.Alpha8);
            var canvas = new Canvas(mask);

            var paint = new Paint(PaintFlags.AntiAlias);
            paint.Color = Color.White;
            canvas.DrawRect(0f,
                            0f,
                            (float)width,
                            (float)height, 
                            paint);

            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Clear));

            var metrics = Context.Resources.DisplayMetrics;
            // The radius is treated as dp. For example, a 200 px wide view at density 2.0 gives
            // getRadius 100, which converts to a 200 px corner radius.
            var xRadius = TypedValue.ApplyDimension(ComplexUnitType.Dip, getRadius(width, height), metrics);
            canvas.DrawRoundRect(
                new RectF(0f, 0f, (float)width, (float)height), 
                xRadius,
                xRadius,
                paint);

            return mask;
        }

        /// <summary>
        /// Integer division: a width of 201 gives 100. Subclasses can override this to get other
        /// corner radii.
        /// </summary>
        protected virtual float getRadius(int width, int height) { return width / 2; }
    }
}
