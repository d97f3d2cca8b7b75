/*
 * Adapts an execute delegate and an optional predicate to ICommand for WPF bindings. A missing
 * predicate means the command can always run. CanExecuteChanged subscribers are attached to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own input and focus events.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Applications.Shared.ViewModel
{
	public class RelayCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		public RelayCommand(Action<object> execute)
			: this(execute, null)
		{
		}

		public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			// Rejecting a null execute delegate here keeps Execute from failing later.
			if (execute == null)
				throw new ArgumentNullException(nameof(execute));

			_execute = execute;
			_canExecute = canExecute;
		}

		[DebuggerStepThrough]
		public bool CanExecute(object parameter)
		{
			if (_canExecute != null)
				return _canExecute(parameter);
			return true;
		}

		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public void Execute(object parameter)
		{
			_execute(parameter);
		}
	}
}
