using System.Threading.Tasks;
using MvvmCross.Commands;
using LorroTro.App.Data.Entities;

namespace LorroTro.App.Core.Base
{
    /// <summary>
    /// One switchable service row of a device or group screen. Changes of the device and of the
    /// service are forwarded by property name to the two virtual handlers.
    /// </summary>
    public class ToggleDeviceServiceModel : BaseModel
    {
        #region Properties

        public virtual string Description => null;

        public DeviceEntity Device { get; }

        public DeviceServiceEntity Service { get; }

        public virtual string Title => Service.Caption;

        public IMvxCommand ToggleCommand { get; }

        public virtual bool ToggleState => false;

        #endregion

        #region Methods

        public virtual void OnDevicePropertyChanged(string propertyName)
        {
        }

        public virtual void OnServicePropertyChanged(string propertyName)
        {
        }

        /// <summary>
        /// Runs ToggleAsync; a failure is shown by AppCore.RunTaskAsync.
        /// </summary>
        public async void Toggle()
        {
            await AppCore.RunTaskAsync(ToggleAsync).ConfigureAwait(false);
        }

        public virtual Task ToggleAsync()
        {
            return Task.CompletedTask;
        }

        #endregion

        #region Constructor

        public ToggleDeviceServiceModel(DeviceEntity device, DeviceServiceEntity service)
        {
            Device = device;
            Service = service;
            ToggleCommand = new MvxCommand(Toggle);

            Device.PropertyChanged += (sender, e) => OnDevicePropertyChanged(e.PropertyName);
            Service.PropertyChanged += (sender, e) => OnServicePropertyChanged(e.PropertyName);
        }

        #endregion
    }
}
