/*
 * Lists the selectable fan follow-up durations and reports each tap to the caller. Prepare stores
 * the Param from the fan screen and marks the item whose CValue matches the current setting. A tap
 * clears every mark, marks the tapped item and calls the Param callback straight away.
 * GoBackCommand only closes the screen and confirms nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Home.Core.Models.Fan;
using MvvmCross.Core.ViewModels;

namespace Home.Core.ViewModels.Gam.Fan
{
    public class TrailingDurationViewModel : BaseConnectedViewModel<TrailingDurationViewModel.Param>
    {
        private const int ITEM_CNT = 20;

        public class Param
        {
            public Action<int> SelectTrailingDuration { get; set; }
            public int CurrentSelection { get; set; }
        }

        /// <summary>
        /// Set in Prepare. The tap handler depends on it, so Prepare must run before any selection.
        /// </summary>
        private Param _param; 

        public List<TrailingDurationItem> TrailingDurationItems { get; private set; }

        public TrailingDurationViewModel() : base()
        {   
            TrailingDurationItems = TrailingDurationItem.GetAvailableTrailingDurationItems(Loca);
            TrailingDurationItemSelectedCommand = new MvxCommand<TrailingDurationItem>(selectTrailingDuration);
            GoBackCommand = new MvxAsyncCommand(goBack);
        }

        public override void Prepare(TrailingDurationViewModel.Param parameter)
        {
            _param = parameter;
            setSelection(_param.CurrentSelection);
        }

        public IMvxCommand<TrailingDurationItem> TrailingDurationItemSelectedCommand { get; private set; }

        private void selectTrailingDuration(TrailingDurationItem item)
        {
            deselectAll(); 
            item.IsSelected = true;
            // Reports the value on every tap, so picking several items in a row writes each of
            // them.
            _param.SelectTrailingDuration(item.CValue);
        }

        public IMvxAsyncCommand GoBackCommand { get; private set; }

        private async Task goBack()
        {
            await NavigationService.Close(this);
        }

        private void deselectAll()
        {
            foreach (var item in TrailingDurationItems)
            {
                item.IsSelected = false; 
            }
        }

        /// <summary>
        /// If no item has the given CValue (for example 0 when there is no device and no item uses
        /// 0), nothing is shown as selected.
        /// </summary>
        private void setSelection(int cValue)
        {
            TrailingDurationItem item = TrailingDurationItems.Find(obj => obj.CValue == cValue); 
            if (item != null)
            {
                item.IsSelected = true; 
            }
        }
    }
}
