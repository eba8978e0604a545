// Stand-in for MvvmCross: navigation between view models through a host presenter.
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    /// <summary>Opens and closes view models.</summary>
    public interface IMvxNavigationService
    {
        /// <summary>Builds, prepares and shows <typeparamref name="TViewModel"/>.</summary>
        Task<bool> Navigate<TViewModel>() where TViewModel : class, IMvxViewModel;
        /// <summary>As <see cref="Navigate{TViewModel}"/>, handing <paramref name="param"/> to Prepare(param).</summary>
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : class, IMvxViewModel<TParameter>;
        /// <summary>Closes <paramref name="viewModel"/>.</summary>
        Task<bool> Close(IMvxViewModel viewModel);
    }

    /// <summary>What the host supplies to show and close view models (its views).</summary>
    public interface IMvxViewPresenter
    {
        /// <summary>Shows the view for <paramref name="viewModel"/>.</summary>
        void Show(IMvxViewModel viewModel);
        /// <summary>Closes the view for <paramref name="viewModel"/>.</summary>
        void Close(IMvxViewModel viewModel);
    }

    /// <summary>Builds view models through <see cref="Mvx.IoCProvider"/>, runs Prepare(), Prepare(param), Initialize(), then presents them.</summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewPresenter _presenter;

        /// <summary>Uses <paramref name="presenter"/> to show and close.</summary>
        public MvxNavigationService(IMvxViewPresenter presenter) => _presenter = presenter;

        /// <inheritdoc/>
        public Task<bool> Navigate<TViewModel>() where TViewModel : class, IMvxViewModel => ShowAsync(Create<TViewModel>());

        /// <inheritdoc/>
        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : class, IMvxViewModel<TParameter>
        {
            var viewModel = Create<TViewModel>();
            ((IMvxViewModel<TParameter>)viewModel).Prepare(param);
            return ShowAsync(viewModel);
        }

        /// <inheritdoc/>
        public Task<bool> Close(IMvxViewModel viewModel)
        {
            _presenter.Close(viewModel);
            return Task.FromResult(true);
        }

        private static TViewModel Create<TViewModel>() where TViewModel : class, IMvxViewModel
        {
            var viewModel = Mvx.IoCProvider.IoCConstruct<TViewModel>();
            viewModel.Prepare();
            return viewModel;
        }

        private async Task<bool> ShowAsync(IMvxViewModel viewModel)
        {
            await viewModel.Initialize().ConfigureAwait(false);
            _presenter.Show(viewModel);
            return true;
        }
    }
}
