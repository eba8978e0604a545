/*
 * Shows the about screen for one device handed over through NavigationParams, with the device's
 * name, image and accent color. Prepare(NavigationParams) must run first, since Device stays null
 * until then and AccentingColor reads it.
 */
using MvvmCross.ViewModels;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels
{
    public class AboutDeviceViewModel : AboutViewModel, IMvxViewModel<AboutDeviceViewModel.NavigationParams>, IAccentingColor
    {
        public Color AccentingColor { get { return Device.Settings.DisplayColor; } }

        public DeviceEntity Device { get; private set; }

        /// <summary>
        /// Takes the device from the parameter and copies its name and image into the base view
        /// model before building the rows.
        /// </summary>
        public void Prepare(NavigationParams parameter)
        {
            Device = parameter.Device;
            Title = Resources.TitleAboutDevice;
            Name = Device.Name;
            Image = Device.Settings.Image;
            UseBackground = false;
            // Four rows in order: type, model, firmware version, and the MAC address as formatted
            // by the personalization service.
            Data.AddRange(new AboutItemModel[]
            {
                new AboutItemModel
                {
                    Title = Resources.TitleModel,
                    Value = Device.Type
                },
                new AboutItemModel
                {
                    Title = Resources.TitleModelNumber,
                    Value = Device.Model
                },
                new AboutItemModel
                {
                    Title = Resources.TitleFirmwareVersion,
                    Value = Device.FirmwareVersion
                },
                new AboutItemModel
                {
                    Title = Resources.TitleMacAddress,
                    Value = AppClient.PersonalizationService.FormatMacAddress(Device.MacAddress)
                }
            });
        }

        public class NavigationParams
        {
            public DeviceEntity Device { get; set; }
        }
    }
}
