// Stand-in for MvvmCross 5's commands and interactions (MvvmCross.Core.ViewModels): synchronous and
// asynchronous commands over delegates, and interactions a view subscribes to.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<T> : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute() => canExecute == null || canExecute();
        public bool CanExecute(object parameter) => CanExecute();

        public void Execute()
        {
            if (CanExecute())
                execute();
        }

        public void Execute(object parameter) => Execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => canExecute == null || canExecute(parameter);
        public bool CanExecute(object parameter) => CanExecute((T)parameter);

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                execute(parameter);
        }

        public void Execute(object parameter) => Execute((T)parameter);
    }

    /// <summary>
    /// Runs its task; while one runs, a second execution is refused unless concurrent executions are
    /// allowed.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool allowConcurrentExecutions;
        private int concurrentExecutions;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            this.allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool IsRunning => concurrentExecutions > 0;

        protected async Task Run(Func<Task> task)
        {
            if (!allowConcurrentExecutions && Interlocked.CompareExchange(ref concurrentExecutions, 1, 0) != 0)
                return;
            if (allowConcurrentExecutions)
                Interlocked.Increment(ref concurrentExecutions);
            RaiseCanExecuteChanged();
            try
            {
                await task();
            }
            finally
            {
                Interlocked.Decrement(ref concurrentExecutions);
                RaiseCanExecuteChanged();
            }
        }

        protected bool NotBlocked => allowConcurrentExecutions || concurrentExecutions == 0;
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> execute;
        private readonly Func<bool> canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute() => NotBlocked && (canExecute == null || canExecute());
        public bool CanExecute(object parameter) => CanExecute();

        public Task ExecuteAsync(object parameter = null)
        {
            return CanExecute() ? Run(execute) : Task.CompletedTask;
        }

        public void Execute() => ExecuteAsync();
        public void Execute(object parameter) => ExecuteAsync(parameter);
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> execute;
        private readonly Func<T, bool> canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => NotBlocked && (canExecute == null || canExecute(parameter));
        public bool CanExecute(object parameter) => CanExecute((T)parameter);

        public Task ExecuteAsync(T parameter)
        {
            return CanExecute(parameter) ? Run(() => execute(parameter)) : Task.CompletedTask;
        }

        public void Execute(T parameter) => ExecuteAsync(parameter);
        public void Execute(object parameter) => ExecuteAsync((T)parameter);
    }

    public class MvxValueEventArgs<T> : EventArgs
    {
        public MvxValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public interface IMvxInteraction
    {
        event EventHandler Requested;
    }

    public interface IMvxInteraction<T>
    {
        event EventHandler<MvxValueEventArgs<T>> Requested;
    }

    public class MvxInteraction : IMvxInteraction
    {
        public event EventHandler Requested;

        public void Raise() => Requested?.Invoke(this, EventArgs.Empty);
    }

    public class MvxInteraction<T> : IMvxInteraction<T>
    {
        public event EventHandler<MvxValueEventArgs<T>> Requested;

        public void Raise(T request) => Requested?.Invoke(this, new MvxValueEventArgs<T>(request));
    }
}
