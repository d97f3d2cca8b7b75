/*
 * Maps list items to view types and view types to layouts. A null item gives the footer type 999
 * and the add-device row layout. Any other item gives type 0 and the device cell layout.
 */
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace Home.Droid.Views.StartScreen
{
    public class DeviceInfoRecyclerViewTemplateSelector : IMvxTemplateSelector
    {
        /// <summary>
        /// This value must differ from 0, the device cell type, or footer rows would inflate the
        /// wrong layout.
        /// </summary>
        public const int VIEW_TYPE_FOOTER = 999;
        public int GetItemLayoutId(int fromViewType)
        {
            if (fromViewType == VIEW_TYPE_FOOTER)
            {
                return Resource.Layout.row_add_device;
            }

            return Resource.Layout.device_info_cell;
        }

        public int GetItemViewType(object forItemObject)
        {
            if (forItemObject == null)
            {
                return VIEW_TYPE_FOOTER;
            }

            return 0;
        }
    }
}
