/*
 * Declares a read-only palette of named MvvmCross colors plus a list of device color choices.
 * Every member is a getter, so callers only read what an implementation supplies. Numbered names
 * such as Grey1 through Grey8 are separate properties, not an indexed collection.
 */
using System.Collections.Generic;
using Home.Core.Models;
using MvvmCross.Platform.UI;

namespace Home.Core.Services.Interfaces
{
    public interface IColorService
    {
        MvxColor Blue1 { get; }

        MvxColor Blue2 { get; }

        MvxColor Blue3 { get; }

        MvxColor Blue4 { get; }

        MvxColor Green { get; }

        MvxColor Green1 { get; }

        MvxColor Green2 { get; }

        MvxColor Green3 { get; }

        MvxColor Green4 { get; }

        MvxColor Green5 { get; }

        MvxColor Orange1 { get; }

        MvxColor Black { get; }

        MvxColor White { get; }

        MvxColor Grey1 { get; }

        MvxColor Grey2 { get; }

        MvxColor Grey3 { get; }

        MvxColor Grey4 { get; }

        MvxColor Grey5 { get; }

        MvxColor Grey6 { get; }

        MvxColor Grey7 { get; }

        MvxColor Grey8 { get; }

        MvxColor Yellow { get; }

        MvxColor Yellow2 { get; }

        MvxColor Red { get; }

        MvxColor Red2 { get; }

        /// <summary>
        /// Stands apart from the numbered color families; its value comes entirely from the
        /// implementation.
        /// </summary>
        MvxColor DemoModeColor { get; }

        /// <summary>
        /// Gets the color selection list.
        /// </summary>
        /// <value>The color selection list.</value>
        IList<DeviceColorItem> ColorSelectionList { get; }
    }
}
