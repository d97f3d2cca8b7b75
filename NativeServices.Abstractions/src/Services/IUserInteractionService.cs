/*
 * Contract for presenting SelectorItems to choose from, with an optional title and a cancel label
 * that defaults to "Cancel"; the callback takes a SelectorItem.
 */
using NativeServices.Abstractions.Models;
using System;
using System.Collections.Generic;

namespace NativeServices.Abstractions.Services
{
    public interface IUserInteractionService
    {
        void Selector(
            IEnumerable<SelectorItem> items,
            Action<SelectorItem> selector,
            string title = null,
            string cancelButton = "Cancel");
    }
}
