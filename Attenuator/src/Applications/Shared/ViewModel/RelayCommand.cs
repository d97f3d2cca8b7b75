using System;
using System.Windows.Input;

namespace Applications.Shared.ViewModel
{
	/// <summary>
	/// Basic ICommand implementation
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action<object> execute;
		private readonly Predicate<object> canExecute;

		/// <summary>
		/// Initialize the RelayCommand
		/// </summary>
		/// <param name="execute">The command to be executed</param>
		public RelayCommand( Action<object> execute )
			: this( execute, null )
		{
		}

		/// <summary>
		/// Initialize the RelayCommand
		/// </summary>
		/// <param name="execute">The command to be executed</param>
		/// <param name="canExecute">The command returns if the RelayCommand can be executed or not</param>
		public RelayCommand( Action<object> execute, Predicate<object> canExecute )
		{
			// execute is required. canExecute may be null, which means the command can always
			// execute.
			if ( execute == null )
			{
				throw new ArgumentNullException( @"execute" );
			}

			this.execute = execute;
			this.canExecute = canExecute;
		}

		#region ICommand Members

		[System.Diagnostics.DebuggerStepThrough]
		public bool CanExecute( object parameter )
		{
			// A missing predicate means the command is always executable.
			return canExecute == null ? true : canExecute( parameter );
		}

		/// <summary>
		/// Event to be raised 
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			// CommandManager re-raises this on its own input-driven requeries, not when view-model
			// state changes. It holds these handlers weakly, so subscribers must keep their own
			// reference.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		/// <summary>
		/// Exectues the command with the given parameter
		/// </summary>
		/// <param name="parameter">The commands parameter</param>
		public void Execute( object parameter )
		{
			execute( parameter );
		}

		#endregion
	}
}
