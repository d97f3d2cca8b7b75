/*
 * Lists connected HID interfaces for a selection dialog. InterfaceItem wraps one interface and
 * takes its display text from SharedUtility. InterfaceSelectionViewModel builds the list when
 * constructed and again on the refresh command, preselects the first entry and enables selection
 * only when something was found. The OK command closes the window passed as the command parameter
 * with a true dialog result. Candidates come from InterfaceHid.GetList and are kept only when
 * their serial ends with one of two suffixes.
 */
using Applications.Shared.ViewModel;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using Talralor.DotNETLibrary.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows;

namespace Applications.Shared.ViewModel
{
	public class InterfaceItem
	{
		private readonly IInterface @interface;

		public IInterface Interface
		{
			get { return @interface; }
		}

		public InterfaceItem( IInterface @interface )
		{
			this.@interface = @interface;
		}

		public override string ToString()
		{
			return SharedUtility.GetText( Interface );
		}
	}
}

namespace Applications.InterfaceSelection
{
	internal class InterfaceSelectionViewModel : ViewModelBase, IDisposable
	{
		protected static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		private InterfaceItem @interface;
		private ObservableCollection<InterfaceItem> interfaceList;
		private bool interfaceEnabled;

		#region ctor
		public InterfaceSelectionViewModel()
		{
			InitInterfaceList();

			// Both commands report that they can always execute.
			CommandRefresh = new RelayCommand( delegate ( object obj ){ CmdRefreshClick( obj ); }, delegate( object obj ){ return true;} );
			CommandOk = new RelayCommand( delegate ( object obj ){ 
				CmdOkClick( obj );
			}, delegate( object obj ){ return true;} );
		}
		#endregion ctor

		#region property
		public ObservableCollection<InterfaceItem> InterfaceList
		{
			get { return interfaceList; }
			private set { interfaceList = value; }
		}

		public InterfaceItem Interface
		{
			get { return @interface; }
			set { @interface = value; }
		}

		public bool InterfaceEnabled
		{
			get { return interfaceEnabled; }
			private set { interfaceEnabled = value; }
		}

		public ICommand CommandRefresh { get; private set; }

		public ICommand CommandOk { get; private set; }
		#endregion property

		#region private method
		private void InitInterfaceList()
		{
			var interfaces = GetHidInterfaces();
			if ( interfaces.Any() )
			{
				// A new collection is assigned on every scan, so bindings only see it after the
				// change notifications raised at the end.
				InterfaceList = new ObservableCollection<InterfaceItem>();
				foreach ( var item in interfaces )
				{
					InterfaceList.Add( new InterfaceItem( item ) );
				}

				// The first found interface is preselected.
				Interface = InterfaceList[0];
				InterfaceEnabled = true;
			}
			else
			{
				// Clear InterfaceList
				InterfaceList = new ObservableCollection<InterfaceItem>();
				Interface = null;
				InterfaceEnabled = false;
			}

			// The property setters raise no notifications themselves, so the changed state is
			// announced here after both branches.
			RaisePropertyChanged( "InterfaceList" );
			RaisePropertyChanged( EmbeddedStrings.Lookup( 22970 ) );
			RaisePropertyChanged( EmbeddedStrings.Lookup( 22955 ) );
		}
		#endregion private method

		#region public helper method
		/// <summary>
		/// Get all available HID interfaces 
		/// </summary>
		public static List<InterfaceHid> GetHidInterfaces()
		{
			List<InterfaceHid> interfaces = new List<InterfaceHid>();

			foreach ( InterfaceHid item in InterfaceHid.GetList( ConstantPool.Lookup( 11 ), ConstantPool.Lookup( 12 ), null ) )
			{
				// Entries with a null or empty serial are skipped before the suffix check.
				if ( !string.IsNullOrEmpty( item.Serial ) )
				{
					// For example, a serial ending in "-BTAP" is kept, while one ending in "-XXXX"
					// is dropped.
					if ( item.Serial.EndsWith( "-HRPD" ) || item.Serial.EndsWith( "-BTAP" ) )
					{
						interfaces.Add( item );
					}
				}
			}

			return interfaces;
		}

		private void Close( Window win )
		{
			// WPF allows DialogResult to be set only on a window shown with ShowDialog, and throws
			// InvalidOperationException otherwise.
			win.DialogResult = true;
			win.Close();
		}
		#endregion public helper method

		#region implementation of IDisposable

		public void Dispose()
		{
		}

		#endregion
		#region Eventhandler
		#region Clicks

		private void CmdRefreshClick( object parameter )
		{
			// Refresh rescans the devices and resets the selection to the first result, discarding
			// any earlier choice.
			InitInterfaceList();
		}

		private void CmdOkClick( object parameter)
		{
			// The command parameter must be the dialog Window, because the as cast turns anything
			// else into null.
			Close( parameter as Window );
		}		
		#endregion Clicks
		#endregion Eventhandler
	}
}
