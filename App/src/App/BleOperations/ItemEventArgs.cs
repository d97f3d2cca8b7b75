/*
 * Carries the work item that the work queue reports through its ItemReceived event.
 */
using System;

namespace App.BleOperations
{
    internal class ItemEventArgs : EventArgs
    {
        public WorkItem Item { get; private set; }

        internal ItemEventArgs(WorkItem item)
        {
            this.Item = item;
        }
    }
}
