/*
 * Holds either variable names to refresh or a custom callback. Each constructor sets exactly one
 * of them and leaves the other null.
 */
using System;

namespace Home.Core.Models
{
    public class NotificationAction
    {
        public String[] VariablesToRefresh { get; private set; }

        public Action CustomAction { get; private set; }

        public NotificationAction(String[] varsToRefresh)
        {
            VariablesToRefresh = varsToRefresh;
        }

        public NotificationAction(Action customAction)
        {
            CustomAction = customAction;
        }
    }
}
