/*
 * Every item gets view type 0, and any view type maps to the single trailing-duration cell layout,
 * so all rows share one layout.
 */
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace Home.Droid.Views.Gam.Fan
{
    public class TrailingDurationRecyclerViewTemplateSelector : IMvxTemplateSelector
    {
        public int GetItemLayoutId(int fromViewType)
        {
            return Resource.Layout.XMLTrailingDurationCell;
        }   

        public int GetItemViewType(object forItemObject)
        {
            return 0;
        }
    }
}
