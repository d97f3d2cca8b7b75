/*
 * Backs an interface selection dialog. Refresh enumerates HID devices with the shared vendor and
 * product IDs and keeps those whose serial ends in one of two suffixes. It wraps them in items,
 * preselects the first and enables selection only when one was found. The OK command closes the
 * passed window with a positive dialog result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using Talralor.DotNETLibrary.Log;

namespace Applications.Shared.ViewModel
{
	internal class InterfaceViewModel : ViewModelBase, IDisposable
	{
		protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		private InterfaceItem _item;
		private ObservableCollection<InterfaceItem> _interfaceList;
		private bool _interfaceEnabled;
		private ICommand _commandRefresh;
		private ICommand _commandOk;

		public ObservableCollection<InterfaceItem> InterfaceList
		{
			get => _interfaceList;
			private set => _interfaceList = value;
		}

		public InterfaceItem Interface
		{
			get => _item;
			set => _item = value;
		}

		public bool InterfaceEnabled
		{
			get => _interfaceEnabled;
			private set => _interfaceEnabled = value;
		}

		public ICommand CommandRefresh
		{
			get => _commandRefresh;
			private set => _commandRefresh = value;
		}

		public ICommand CommandOk
		{
			get => _commandOk;
			private set => _commandOk = value;
		}


		public InterfaceViewModel()
		{
			// Refresh runs before the commands exist, so the list is filled when the view first
			// binds.
			Refresh();

			CommandRefresh = new RelayCommand(p => Refresh(),
				p => true);
			// The command parameter must be the hosting Window, since a null or non-Window value
			// makes CloseWindow throw.
			CommandOk = new RelayCommand(p => Ok(p as Window),
				p => true);
		}

		private void Refresh()
		{
			List<InterfaceHid> interfaceHidList = GetInterfaceHidList();
			if (interfaceHidList.Any())
			{
				// A new collection replaces the old one on every refresh, so bindings see a new
				// instance rather than item changes.
				InterfaceList = new ObservableCollection<InterfaceItem>();
				foreach (InterfaceHid @interface in interfaceHidList)
					InterfaceList.Add(new InterfaceItem(@interface));
				Interface = InterfaceList[0];
				InterfaceEnabled = true;
			}
			else
			{
				InterfaceList = new ObservableCollection<InterfaceItem>();
				Interface = null;
				InterfaceEnabled = false;
			}

			// The property setters raise no notifications, so these calls are what make bound
			// controls pick up the refreshed values.
			RaisePropertyChanged("Interface");
			RaisePropertyChanged("InterfaceList");
			RaisePropertyChanged("InterfaceEnabled");
		}

		public static List<InterfaceHid> GetInterfaceHidList()
		{
			List<InterfaceHid> list = new List<InterfaceHid>();
			// For example, a serial ending in "-0002" or "-FFFF" is kept, while one ending in
			// "-0001" is dropped.
			foreach (InterfaceHid interfaceHid in InterfaceHid.GetList(SharedUtility.usbVid, SharedUtility.usbPid, null))
				if (interfaceHid.Serial.EndsWith("-0002") || interfaceHid.Serial.EndsWith("-FFFF"))
					list.Add(interfaceHid);

			return list;
		}

		private void CloseWindow(Window window)
		{
			// WPF allows setting DialogResult only on a window opened with ShowDialog.
			window.DialogResult = new bool?(true);
			window.Close();
		}

		public void Dispose()
		{
		}

		private void Ok(object parameter)
		{
			CloseWindow(parameter as Window);
		}
	}
}
