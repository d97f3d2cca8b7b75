/*
 * Lists the selectable afterglow periods and reports the user's choice back to the caller through
 * a callback. The caller passes a Param holding that callback and the current value. Prepare keeps
 * it and marks the matching item, and each tap clears all marks, marks the tapped item and hands
 * its CValue to the callback. GoBackCommand only closes the screen, so by then the choice has
 * already been delivered.
 */
using System;
using System.Collections.Generic;
using Home.Core.Models.Light;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace Home.Core.ViewModels.Gam.Light
{
    public class AfterglowPeriodViewModel : BaseConnectedViewModel<AfterglowPeriodViewModel.Param>
    {
        /// <summary>
        /// Supplied by the opening screen; SelectAfterglowPeriod receives the CValue of every item
        /// the user taps.
        /// </summary>
        public class Param
        {
            public Action<int> SelectAfterglowPeriod { get; set; }
            public int CurrentSelection { get; set; }
        }

        private const int ITEM_CNT = 20;

        private Param _param;

        public List<AfterglowPeriodItem> AfterglowPeriodItems { get; private set; }

        public AfterglowPeriodViewModel()
        {
            AfterglowPeriodItems = AfterglowPeriodItem.GetAvailableAfterglowPeriodItems(Loca);
            AfterglowPeriodItemSelectedCommand = new MvxCommand<AfterglowPeriodItem>(selectTrailingDuration);
            GoBackCommand = new MvxAsyncCommand(goBack);
        }

        public override void Prepare(Param parameter)
        {
            _param = parameter;
            setSelection(_param.CurrentSelection);
        }

        public IMvxCommand<AfterglowPeriodItem> AfterglowPeriodItemSelectedCommand { get; private set; }

        /// <summary>
        /// Relies on Prepare having stored _param first; deselecting everything before marking the
        /// tapped item leaves exactly one item selected.
        /// </summary>
        private void selectTrailingDuration(AfterglowPeriodItem item)
        {
            deselectAll();
            item.IsSelected = true;

            _param.SelectAfterglowPeriod(item.CValue);
        }

        public IMvxAsyncCommand GoBackCommand { get; private set; }
        async private System.Threading.Tasks.Task goBack()
        {
            await NavigationService.Close(this);
        }

        private void deselectAll()
        {
            foreach (AfterglowPeriodItem item in AfterglowPeriodItems)
            {
                item.IsSelected = false;
            }
        }

        private void setSelection(int cValue)
        {
            AfterglowPeriodItem selectedItem = AfterglowPeriodItems.Find(obj => obj.CValue == cValue);
            if (selectedItem != null)
            {
                selectedItem.IsSelected = true;
            }
        }
    }
}
