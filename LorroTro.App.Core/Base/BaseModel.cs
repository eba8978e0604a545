using System.ComponentModel;
using MvvmCross;
using LorroTro.App.Core.Services;

namespace LorroTro.App.Core.Base
{
    /// <summary>
    /// Base of every list row and step: raises PropertyChanged by name and resolves the shared
    /// services from the IoC container, as BaseViewModel does.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        #region Properties

        public IAnalyticsService AnalyticsService { get; } = Mvx.IoCProvider.Resolve<IAnalyticsService>();
        public IMessagingService MessagingService { get; } = Mvx.IoCProvider.Resolve<IMessagingService>();
        public IStylingService StylingService { get; } = Mvx.IoCProvider.Resolve<IStylingService>();

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the calling thread, which may be a timer thread.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
