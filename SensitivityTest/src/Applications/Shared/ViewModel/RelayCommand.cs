/*
 * Adapts delegates to ICommand so a view model can bind methods as commands. Execute calls the
 * action given at construction, and CanExecute calls the optional predicate, treating a missing
 * predicate as always executable.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

using Talralor.DotNETLibrary.Log;
using Microsoft.Win32;


namespace Applications.Shared.ViewModel
{
    /// <summary>
    /// Implements a command that forwards execution and availability
    /// to the supplied delegates.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class RelayCommand : ICommand
    {
        #region Fields
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        #endregion


        #region Constructor
        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Only execute is required; a null canExecute is accepted and means the command is
            // always available.
            if(execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion


        #region ICommand Members
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so WPF re-queries CanExecute
        /// on its own schedule and this class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        #endregion
    }
}
