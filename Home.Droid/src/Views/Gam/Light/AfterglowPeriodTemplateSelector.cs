/*
 * Tells the RecyclerView that every afterglow-period item uses one view type (0) and one layout,
 * AfterglowPeriodCellView.
 */
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace Home.Droid.Views.Gam.Light
{
    public class AfterglowPeriodTemplateSelector : IMvxTemplateSelector
    {
        public int GetItemLayoutId(int fromViewType)
        {
            return Resource.Layout.AfterglowPeriodCellView;
        }

        public int GetItemViewType(object forItemObject)
        {
            return 0;
        }
    }
}
