using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Views;

namespace Home.Droid.Views.DeviceScan.inner
{
    /// <summary>
    /// Pads the first and last cards so each can sit in the middle of the list; inner cards keep
    /// their own padding.
    /// </summary>
    public class DeviceGroupEdgeDecorator : RecyclerView.ItemDecoration
    {
        private int _cellWidthDp;
        private float _screenDensity;

        public DeviceGroupEdgeDecorator(int cellWidthDp, float screenDensity)
        {
            _cellWidthDp = cellWidthDp;
            _screenDensity = screenDensity;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            base.GetItemOffsets(outRect, view, parent, state);

            var itemCount = state.ItemCount;

            // Get current position of item in RecyclerView
            var childLayoutPosition = parent.GetChildAdapterPosition(view);

            // When no information about the attached recylcer view is available, just keep the items left:
            if (childLayoutPosition == RecyclerView.NoPosition)
            {
                // The view is not yet tied to an adapter position, so the offsets from the base
                // call stay as they are.
                return;
            }

            // This check comes first, so with a single item only the left side gets the centring
            // padding.
            if (childLayoutPosition == 0)
            {
                // For the first item, start with padding so that it stays in the middle:
                var padding = GetRightPadding(parent, view);
                outRect.Set(padding, view.PaddingTop, view.PaddingRight, view.PaddingBottom);
            }
            else if (itemCount > 0 && childLayoutPosition == itemCount - 1)
            {
                // For the last item, end with padding so that it stays in the middle:
                var padding = GetRightPadding(parent, view);
                outRect.Set(view.PaddingLeft, view.PaddingTop, padding, view.PaddingBottom);
            }
            else
            {
                // Items inbetween stay left aligned
                outRect.Set(view.PaddingLeft, view.PaddingTop, view.PaddingRight, view.PaddingBottom);
            }
        }

        /// <summary>
        /// Get the necessary padding to center the view inside the RecyclerView.
        /// </summary>
        /// <param name="recyclerView">RecyclerView.</param>
        /// <param name="view">Item View.</param>
        /// <returns>Padding need for the <paramref name="view"/> to be centered inside the <paramref name="recyclerView"/>.</returns>
        private int GetRightPadding(View recyclerView, View view)
        {
            var viewWidth = view.Width;
            // Before the first layout the width is 0, so the cell width in dp is converted to
            // pixels; e.g. 200 dp at density 2.0 gives 400 px.
            if (viewWidth == 0)
            {
                // View width not yet calculated
                viewWidth = (int)(_cellWidthDp * _screenDensity);
            }

            // The space left on one side once the card is centred: a 1080 px list with a 400 px
            // card gives 340. A card wider than the list gives a negative value.
            var padding = (recyclerView.Width - viewWidth) / 2;
            return padding;
        }
    }
}
