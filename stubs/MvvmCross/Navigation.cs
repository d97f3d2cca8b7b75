// Stand-in for MvvmCross 5's navigation service (MvvmCross.Core.Navigation): creates the view
// model through the container, hands it its parameter, initializes it and reports the navigation.
using System;
using System.Threading.Tasks;
using MvvmCross.Core.Navigation.EventArguments;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.IoC;

namespace MvvmCross.Core.Navigation.EventArguments
{
    public class NavigateEventArgs : EventArgs
    {
        public NavigateEventArgs(IMvxViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public IMvxViewModel ViewModel { get; }
    }
}

namespace MvvmCross.Core.Navigation
{
    public delegate void BeforeNavigateEventHandler(object sender, NavigateEventArgs e);
    public delegate void AfterNavigateEventHandler(object sender, NavigateEventArgs e);
    public delegate void AfterCloseEventHandler(object sender, NavigateEventArgs e);

    public interface IMvxNavigationService
    {
        event BeforeNavigateEventHandler BeforeNavigate;
        event AfterNavigateEventHandler AfterNavigate;
        event AfterCloseEventHandler AfterClose;

        Task Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task Navigate(Type viewModelType);
        Task Navigate(IMvxViewModel viewModel);
        Task Navigate<TParameter>(Type viewModelType, TParameter param);
        Task<bool> Close(IMvxViewModel viewModel);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        public event BeforeNavigateEventHandler BeforeNavigate;
        public event AfterNavigateEventHandler AfterNavigate;
        public event AfterCloseEventHandler AfterClose;

        public Task Navigate<TViewModel>() where TViewModel : IMvxViewModel
            => Navigate(typeof(TViewModel));

        public Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
            => Navigate(typeof(TViewModel), param);

        public Task Navigate(Type viewModelType)
        {
            return Show(Load(viewModelType));
        }

        public Task Navigate(IMvxViewModel viewModel)
        {
            BeforeNavigate?.Invoke(this, new NavigateEventArgs(viewModel));
            viewModel.Prepare();
            return Show(viewModel);
        }

        public Task Navigate<TParameter>(Type viewModelType, TParameter param)
        {
            var viewModel = Load(viewModelType);
            if (viewModel is IMvxViewModel<TParameter> withParameter)
                withParameter.Prepare(param);
            return Show(viewModel);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            AfterClose?.Invoke(this, new NavigateEventArgs(viewModel));
            return Task.FromResult(true);
        }

        private IMvxViewModel Load(Type viewModelType)
        {
            var viewModel = (IMvxViewModel)MvxSimpleIoCContainer.Instance.IoCConstruct(viewModelType);
            BeforeNavigate?.Invoke(this, new NavigateEventArgs(viewModel));
            viewModel.Prepare();
            return viewModel;
        }

        private async Task Show(IMvxViewModel viewModel)
        {
            await viewModel.Initialize();
            AfterNavigate?.Invoke(this, new NavigateEventArgs(viewModel));
        }
    }
}
