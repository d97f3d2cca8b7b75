// Stand-in for MvvmCross 5's view-model layer (MvvmCross.Core.ViewModels): property change
// notification, view models and their lifecycle, the application class and its app start.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.IoC;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// Runs actions on the main thread through the registered dispatcher; a host without one (a
    /// console) has no UI thread, so the action runs on the caller's thread.
    /// </summary>
    public abstract class MvxMainThreadDispatchingObject
    {
        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            if (Mvx.CanResolve<IMvxMainThreadDispatcher>())
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(action, maskExceptions);
            else
                action();
        }
    }

    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body as MemberExpression ?? (property.Body as UnaryExpression)?.Operand as MemberExpression;
            return RaisePropertyChanged(body?.Member.Name);
        }

        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            PropertyChanged?.Invoke(this, changedArgs);
            return Task.CompletedTask;
        }

        public Task RaiseAllPropertiesChanged()
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Prepare();
        Task Initialize();
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxPagedViewModel
    {
        string PagedViewId { get; }
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    /// <summary>
    /// Opens the start view model through the navigation service.
    /// </summary>
    public class MvxNavigationServiceAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        private readonly IMvxNavigationService navigationService;

        public MvxNavigationServiceAppStart(IMvxNavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public void Start(object hint = null)
        {
            navigationService.Navigate<TViewModel>().GetAwaiter().GetResult();
        }
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize() { }

        protected System.Collections.Generic.IEnumerable<Type> CreatableTypes()
        {
            return CreatableTypes(GetType().GetTypeInfo().Assembly);
        }

        protected System.Collections.Generic.IEnumerable<Type> CreatableTypes(Assembly assembly)
        {
            return assembly.CreatableTypes();
        }

        protected void RegisterNavigationServiceAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.LazyConstructAndRegisterSingleton<IMvxAppStart, MvxNavigationServiceAppStart<TViewModel>>();
        }
    }
}
