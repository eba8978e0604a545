// Stand-in for MvvmCross: application and app start.
using System;
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    /// <summary>The application as the host sees it.</summary>
    public interface IMvxApplication
    {
        /// <summary>Sets the application up; the host calls it once.</summary>
        void Initialize();
    }

    /// <summary>Base of the application: remembers which app start to run.</summary>
    public abstract class MvxApplication : IMvxApplication
    {
        private Type _appStartType;

        /// <inheritdoc/>
        public virtual void Initialize() { }

        /// <summary>Chooses the app start that <see cref="Start"/> runs.</summary>
        protected void RegisterCustomAppStart<TAppStart>() where TAppStart : MvxAppStart => _appStartType = typeof(TAppStart);

        /// <summary>Builds the registered app start through <see cref="Mvx.IoCProvider"/> and runs it.</summary>
        public Task Start(object hint = null) => ((MvxAppStart)Mvx.IoCProvider.IoCConstruct(_appStartType)).Start(hint);
    }

    /// <summary>Base of the step that shows the first view model.</summary>
    public abstract class MvxAppStart
    {
        /// <summary>Keeps the navigation service for <see cref="NavigateToFirstViewModel"/>.</summary>
        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService) => NavigationService = navigationService;

        /// <summary>Navigation used to show the first view model.</summary>
        protected IMvxNavigationService NavigationService { get; }

        /// <summary>Shows the first view model.</summary>
        public Task Start(object hint = null) => NavigateToFirstViewModel(hint);

        /// <summary>Navigates to the first view model.</summary>
        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }
}
