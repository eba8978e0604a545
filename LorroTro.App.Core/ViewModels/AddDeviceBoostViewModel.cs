/*
 * Sets up a timed boost for one device, aimed at one of its Outlet or Switch services.
 * Prepare(parameter) fills Services with one spinner entry per such service. BoostService returns
 * the selected service, or the device's first matching service when nothing is selected.
 * AddBoostAsync sends the boost for Minutes and logs an analytics event whose target type depends
 * on the service type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;
using LorroTro.DeviceFramework;

namespace LorroTro.App.Core.ViewModels
{
    public class AddDeviceBoostViewModel : ConfigureBoostViewModel<DeviceEntity>, IAccentingColor
    {
        #region Variables

        private SpinnerModel _selectedService;
        #endregion

        #region Properties

        public Color AccentingColor => Entity.Settings.DisplayColor;

        /// <summary>
        /// SpinnerModel.Data holds the DeviceServiceEntity set in Prepare(parameter), which makes
        /// the cast valid. With nothing selected and no Outlet or Switch service, the result is
        /// null.
        /// </summary>
        public DeviceServiceEntity BoostService => SelectedService != null ? (DeviceServiceEntity) SelectedService.Data : Entity.Services.FirstOrDefault(s => s.TypeUUID == Service.Outlet || s.TypeUUID == Service.Switch);

        public override string EntityName
        {
            get
            {
                // The count check comes first and short-circuits, so BoostService's caption is
                // only read when there are two or more services. For example, a device with one
                // outlet shows its name, while one with two outlets and a selected caption shows
                // that caption.
                if (Entity.Services.Count(s => s.TypeUUID == Service.Outlet || s.TypeUUID == Service.Switch) < 2 || string.IsNullOrWhiteSpace(BoostService.Caption))
                {
                    return Entity.Name;
                }

                return BoostService.Caption;
            }
        }

        public MvxObservableCollection<SpinnerModel> Services { get; } = new MvxObservableCollection<SpinnerModel>();

        public SpinnerModel SelectedService
        {
            get => _selectedService;
            set
            {
                _selectedService = value;
                RaisePropertyChanged(() => SelectedService);
            }
        }

        public string ServicesHint => Resources.HintChooseTarget;

        /// <summary>
        /// The picker appears only when there is a real choice, meaning more than one Outlet or
        /// Switch service.
        /// </summary>
        public bool ShowServices => Services.Count > 1;
        #endregion

        #region Methods

        public override async Task AddBoostAsync()
        {
            await ApiClient.Devices.BoostDeviceServiceAsync(Entity.UUID, BoostService.UUID, TimeSpan.FromMinutes(Minutes)).ConfigureAwait(false);

            // Defaults to "Device" and is replaced by the name of the matching service type.
            var targetType = "Device";

            if (BoostService.TypeUUID == Service.Outlet)
            {
                targetType = "Outlet";
            }
            else if (BoostService.TypeUUID == Service.Switch)
            {
                targetType = "Switch";
            }
            else if (BoostService.TypeUUID == Service.Configuration)
            {
                targetType = "Configuration";
            }

            AnalyticsService.LogEvent("boost", new[]
            {
                new KeyValuePair<string, string>("target", targetType),
                new KeyValuePair<string, string>("target_uuid", BoostService.UUID.ToString()),
                new KeyValuePair<string, string>("duration", Minutes.ToString())
            });
        }

        public override void Prepare()
        {
            base.Prepare();

            BoostHelpMessage = Resources.MessageDeviceBoostHelp;
        }

        public override void Prepare(NavigationParams parameter)
        {
            base.Prepare(parameter);

            // Spinner entries follow the device's service order, and each shows the service
            // caption.
            Services.AddRange(Entity.Services.Where(se => se.TypeUUID == Service.Outlet || se.TypeUUID == Service.Switch).Select(se => new SpinnerModel
            {
                Data = se,
                Text = se.Caption
            }));
        }

        #endregion

    }
}
