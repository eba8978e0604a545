/*
 * Lists three fixed device types. A tap navigates to NewDeviceViewModel, and the MAC address step
 * is turned on only for the LorroTro2 option.
 */
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Models.iOSOnboarding;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema.iOSOnboarding;

namespace LorroTro.App.Core.ViewModels.iOSOnboarding
{
    public class ChooseDeviceViewModel : ListViewModel<ChooseDeviceModel>
    {
        public override void OnItemClicked(ChooseDeviceModel item)
        {
            base.OnItemClicked(item);
            // Reference comparison: only the LorroTro2Option instance itself turns on the MAC
            // address step, so the option properties must stay get-only.
            var showMacAddressStep = item == LorroTro2Option;
            NavigationService.Navigate<NewDeviceViewModel, NewDeviceViewModel.NavigationParams>(new NewDeviceViewModel.NavigationParams
            {
                ShowMacAddressStep = showMacAddressStep,
            });
        }

        /// <summary>
        /// Sets the title and fills the list here rather than in the constructor; the list order is
        /// MiniPower, Glass, then LorroTro2.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            Title = Resources.TitleChooseDevice;

            GenerateOptions();
        }

        private void GenerateOptions()
        {
            Data.Add(LorroTroOption);
            Data.Add(GlassOption);
            Data.Add(LorroTro2Option);
        }

        /// <summary>
        /// Each option is built once per view model when it is constructed. The items placed in
        /// Data are these same instances, which is what lets the reference comparison in
        /// OnItemClicked match.
        /// </summary>
        public ChooseDeviceModel GlassOption { get; } = new ChooseDeviceModel
        {
            DeviceType = NonHomeKitDevice.Glass
        };

        public ChooseDeviceModel LorroTroOption { get; } = new ChooseDeviceModel
        {
            DeviceType = NonHomeKitDevice.MiniPower
        };

        public ChooseDeviceModel LorroTro2Option { get; } = new ChooseDeviceModel
        {
            DeviceType = NonHomeKitDevice.LorroTro2
        };
    }
}
