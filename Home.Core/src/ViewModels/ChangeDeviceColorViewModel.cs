/*
 * Lets the user pick a colour for the connected device from a list. SetSelectedColor finds the
 * entry whose colour matches the device's current colour and selects it through
 * SelectedColorAtIndexCommand. That command clears the other selections, marks the chosen item and
 * sets BackgroundColor, which writes the colour back to the device info.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Home.Core.Models;
using Home.Core.Utils;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Logging;
using MvvmCross.Platform.UI;

namespace Home.Core.ViewModels
{
	public class ChangeDeviceColorViewModel : BaseConnectedViewModel
	{
		#region init

		public ChangeDeviceColorViewModel()
		{
			ColorSelectionList = Colors.ColorSelectionList.Clone();

			SetSelectedColor = new MvxCommand(setSelectedColor);
			SelectedColorAtIndexCommand = new MvxCommand<int>(selectedColorAtIndex);
			CloseCommand = new MvxAsyncCommand(close);
		}

		#endregion


		#region properties

		public IList<DeviceColorItem> ColorSelectionList { get; private set; }

		public ConfiguredDeviceInfo DeviceInfo
		{
			get { return CurrentConnectedDevice?.DeviceInfo; }
		}

		#endregion


		#region commands

		public IMvxCommand SetSelectedColor { get; private set; }

		private void setSelectedColor()
		{
			for (int i = 0; i < ColorSelectionList.Count; i++)
			{
				var item = ColorSelectionList[i];
				// Entries are compared by ARGB value, so a match needs every channel, alpha
				// included, to agree. The first match wins and the loop stops; when the device has
				// no colour, nothing is selected.
				if ((DeviceInfo.Color != null) && (item.Color.ARGB == DeviceInfo.Color.ARGB))
				{
					SelectedColorAtIndexCommand.Execute(i);
					break;
				}
			}
		}

		public IMvxCommand<int> SelectedColorAtIndexCommand { get; private set; }

		private void selectedColorAtIndex(int index)
		{
			// An index such as -1 or Count only logs, and the current selection and colour stay as
			// they were.
			if (index >= 0 && index < ColorSelectionList.Count)
			{
				// Clearing every flag first leaves only the chosen item selected after this call.
				deselectColorItem();

				var item = ColorSelectionList[index];
				item.IsSelected = true;
				BackgroundColor = item.Color;
			}
			else
			{
				Log.Debug("Index out of range!");
			}
		}


		private MvxColor _backgroundColor;

		private void deselectColorItem()
		{
			foreach (var item in ColorSelectionList)
			{
				item.IsSelected = false;
			}
		}

		public MvxColor BackgroundColor
		{
			get
			{
				// The getter reads the device info on every call and falls back to transparent
				// when the device has no colour, so the field only mirrors the last value read.
				_backgroundColor = MvxColors.Transparent;
				if (DeviceInfo.Color != null)
				{
					_backgroundColor = DeviceInfo.Color;
				}

				return _backgroundColor;
			}

			set
			{
				// The colour is stored on the device info before the change is raised, so bindings
				// that re-read the getter see the new value.
				DeviceInfo.Color = value;
				SetProperty(ref _backgroundColor, value);
			}
		}

		public IMvxAsyncCommand CloseCommand { get; private set; }

		private async Task close()
		{
			await NavigationService.Close(this);
		}

		#endregion
	}
}
