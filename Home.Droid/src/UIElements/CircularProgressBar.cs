/*
 * A custom view that draws a circular progress indicator in four layers. An optional filled disc
 * sits at the bottom, with a full background ring over it and a second full padding ring on a
 * slightly different box. On top is a progress arc that starts at the top and sweeps clockwise.
 * Colors and widths are kept in fields, and each property setter stores its value and calls
 * Refresh. Refresh copies the fields into the four Paint objects and invalidates the view so
 * OnDraw repaints. Init runs in every constructor and creates those paints, which Refresh depends
 * on.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Home.Core.Services.Interfaces;
using MvvmCross.Platform;
using MvvmCross.Plugins.Color.Droid;

namespace Home.Droid.UIElements
{
    public class CircularProgressBar : View
    {
        private Paint ringPaint, progressPaint, paddingRingPaint, fillPaint;

        /// <summary>
        /// Resolved from the MvvmCross container on each access; it is read only in Init.
        /// </summary>
        private IColorService ColorService => Mvx.Resolve<IColorService>();
        private Color ringColor = Color.Red;
        private Color progressColor = Color.AliceBlue;
        private Color paddingRingColor = Color.Transparent;
        private Color fillColor = Color.Transparent;

        /// <summary>
        /// These hold dp values until Init converts them to pixels, and pixels after that.
        /// </summary>
        private float ringLineWidth = 5f;
        private float paddingLineWidth = 4f;
        private float progressLineWidth = 5f;
        /// <summary>
        /// A fraction of the full circle: 0.3 means 30 percent.
        /// </summary>
        private float progress = 0.3f;

        /// <summary>
        /// Degrees in a full circle, used for the two complete rings.
        /// </summary>
        const float MaxProgress = 360.0f;

        public CircularProgressBar(Context context) : base(context)
        {
            Init();
        }

        public CircularProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public CircularProgressBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init();
        }

        public float Progress
        {
            get
            {
                return progress;
            }
            set
            {
                // The value is not clamped. The sweep is 360 times the value, so 0.25 gives 90
                // degrees.
                progress = value;
                Refresh();
            }
        }

        public Color FillColor
        {
            get
            {
                return fillColor;
            }
            set
            {
                fillColor = value;
                Refresh();
            }
        }

        public float RingLineWidth
        {
            get
            {
                return ringLineWidth;
            }
            set
            {
                // The setter takes dp, truncates it to an int (4.7 becomes 4) and stores pixels.
                // The getter returns pixels, so assigning a read value back converts it a second
                // time.
                ringLineWidth = ConvertFromDpPxToDefault(Context, (int)value);
                Refresh();
            }
        }

        public Color RingColor
        {
            get
            {
                return ringColor;
            }
            set
            {
                ringColor = value;
                Refresh();
            }
        }

        public float PaddingLineWidth
        {
            get
            {
                return paddingLineWidth;
            }
            set
            {
                paddingLineWidth = ConvertFromDpPxToDefault(Context, (int)value);
                Refresh();
            }
        }

        public Color PaddingRingColor
        {
            get
            {
                return paddingRingColor;
            }
            set
            {
                paddingRingColor = value;
                Refresh();
            }
        }

        public float ProgressLineWidth
        {
            get
            {
                return progressLineWidth;
            }
            set
            {
                progressLineWidth = ConvertFromDpPxToDefault(Context, (int)value);
                Refresh();
            }
        }

        public Color ProgressColor
        {
            get
            {
                return progressColor;
            }
            set
            {
                progressColor = value;
                Refresh();
            }
        }


        void Init()
        {
            // Colors from the color service replace the field defaults for the ring and the
            // progress arc.
            ringColor = ColorService.Grey4.ToAndroidColor();
            progressColor = ColorService.Blue1.ToAndroidColor();
            // Converts the dp defaults once; at density 2.0 the default 5 dp ring becomes 10 px.
            ringLineWidth = ConvertFromDpPxToDefault(Context, (int)ringLineWidth);
            paddingLineWidth = ConvertFromDpPxToDefault(Context, (int)paddingLineWidth);
            progressLineWidth = ConvertFromDpPxToDefault(Context, (int)progressLineWidth);

            ringPaint = new Paint();
            ringPaint.Color = ringColor;
            ringPaint.StrokeWidth = ringLineWidth;
            ringPaint.SetStyle(Paint.Style.Stroke);
            ringPaint.AntiAlias = true;

            progressPaint = new Paint();
            progressPaint.Color = progressColor;
            progressPaint.StrokeWidth = progressLineWidth;
            progressPaint.SetStyle(Paint.Style.Stroke);
            progressPaint.AntiAlias = true;

            paddingRingPaint = new Paint();
            paddingRingPaint.Color = paddingRingColor;
            paddingRingPaint.StrokeWidth = paddingLineWidth;
            paddingRingPaint.SetStyle(Paint.Style.Stroke);
            paddingRingPaint.AntiAlias = true;

            fillPaint = new Paint();
            // Transparent, which matches fillColor's default until FillColor is set.
            fillPaint.Color = Color.Transparent;
            fillPaint.SetStyle(Paint.Style.Fill);
            fillPaint.AntiAlias = true;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // A stroke is centered on the box edge, so insetting by the wider of the ring and
            // progress widths keeps both strokes inside the view. The padding ring box is inset by
            // its own width and uses the canvas size instead.
            var ringBox = new RectF(lineWidth, lineWidth, Width - lineWidth, Height - lineWidth);
            var progressBox = new RectF(paddingLineWidth, paddingLineWidth, canvas.Width - paddingLineWidth, canvas.Height - paddingLineWidth);

            //DRAW FILL NODE
            canvas.DrawOval(ringBox, fillPaint);

            // DRAW NORMAL RING BOX
            canvas.DrawArc(ringBox, 0, MaxProgress, false, ringPaint);

            // DRAW PADDING RING
            canvas.DrawArc(progressBox, 0, MaxProgress, false, paddingRingPaint);

            // DRAW PROGRESS ARC
            Path path = new Path();
            // -90 degrees is the top of the circle. 3.6 * Progress * 100 equals 360 * Progress, so
            // 0.3 sweeps 108 degrees.
            path.AddArc(ringBox, -90, 3.6f * Progress * 100);
            canvas.DrawPath(path, progressPaint);
        }

        /// <summary>
        /// The larger of the progress and ring widths, used to inset the main ring box.
        /// </summary>
        private float lineWidth
        {
            get
            {
                return Math.Max(progressLineWidth, ringLineWidth);
            }
        }

        /// <summary>
        /// Pushes every field into the paints, even the unchanged ones, and then requests a redraw.
        /// </summary>
        void Refresh()
        {
            ringPaint.StrokeWidth = ringLineWidth;
            ringPaint.Color = ringColor;
            progressPaint.StrokeWidth = progressLineWidth;
            progressPaint.Color = progressColor;
            paddingRingPaint.StrokeWidth = paddingLineWidth;
            paddingRingPaint.Color = paddingRingColor;
            fillPaint.Color = fillColor;
            Invalidate();
        }

        /// <summary>
        /// Converts dp to pixels with the display density; for example, 4 dp at density 3.0 gives
        /// 12 px.
        /// </summary>
        static float ConvertFromDpPxToDefault(Context ctx, int size)
        {
            float defaultsize = TypedValue.ApplyDimension(ComplexUnitType.Dip, size, ctx.Resources.DisplayMetrics);
            return defaultsize;
        }
    }
}
