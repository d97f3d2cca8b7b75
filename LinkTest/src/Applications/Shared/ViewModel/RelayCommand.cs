/*
 * Adapts delegates to WPF's ICommand. Execute forwards to the stored action, CanExecute forwards
 * to the optional predicate, and CanExecuteChanged is tied to CommandManager's requery event.
 */
#region Using statements

using Talralor.DotNETLibrary.Log;
using DirectTestModeApp.Properties;
using System;
using System.Windows.Input;

#endregion

namespace Applications.Shared.ViewModel
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute)
          : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if(execute == null)
            {
                throw new ArgumentNullException(Resources.EXCEPTION_EXECUTE);
            }
            this.execute = execute;
            this.canExecute = canExecute;
        }

        #region System overridables

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // A command built without a predicate is always executable.
            return this.canExecute == null ? true : this.canExecute(parameter);
        }

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so WPF re-queries CanExecute
        /// on its own, for example after focus or input changes, and this class never raises the
        /// event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }

        #endregion
    }
}
