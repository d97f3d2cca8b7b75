using System;
using System.Windows.Input;

// The app's RelayCommand and UiThread hand on to WPF (CommandManager, Dispatcher), which does not
// load here: the main window's view model, compiled in, gets these plain forms of the two. The
// commands never report a change of CanExecute, and the actions run on the calling thread.
namespace Applications.Shared.ViewModel
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);
    }
}

namespace Applications.Shared.View
{
    public abstract class UiThread
    {
        public static void InvokedOnMainThread(Action action) => action();
    }
}
