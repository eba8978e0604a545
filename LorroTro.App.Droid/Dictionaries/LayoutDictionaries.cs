/*
 * Chooses the cell layout resource for each model type shown in a list.
 */
using System;
using System.Collections.Generic;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Models.AndroidOnboarding;

namespace LorroTro.App.Droid.Dictionaries
{
    /// <summary>
    /// The keys are exact runtime types, so a lookup with a model's GetType finds only that type,
    /// never a base class. Several models share one layout: cell_edit_text serves four models and
    /// cell_generic_list serves four. cell_select_color, cell_toggle_beep_service,
    /// cell_analytics_live_stats and cell_list_item_horizontal each serve two. Any change to a
    /// shared layout must still fit every model mapped to it. As with a collection initializer, a
    /// duplicate type key throws while the class initializes, and a missing type makes the indexer
    /// throw KeyNotFoundException.
    /// </summary>
    public static class LayoutDictionaries
    {
        /*
         * Item Layouts
         */
        public static Dictionary<Type, int> ItemLayouts { get; } = new Dictionary<Type, int>()
        {
            { typeof(ActionModel), Resource.Layout.cell_action },
            { typeof(ChooseDeviceModel), Resource.Layout.cell_choose_device },
            { typeof(EnablePairingModeModel), Resource.Layout.cell_enable_pairing_mode },
            { typeof(WifiInformationModel), Resource.Layout.cell_generic_label_content },
            { typeof(WifiModel), Resource.Layout.cell_generic_list },

            { typeof(AboutItemModel), Resource.Layout.cell_about_item },
            { typeof(AddToGroupModel), Resource.Layout.cell_add_to_group },
            { typeof(AnalyticsHistoricalEnergyModel), Resource.Layout.cell_analytics_historical_energy },
            { typeof(AnalyticsLiveEnergyModel), Resource.Layout.cell_analytics_live_energy },
            { typeof(AnalyticsOutletOnCountModel), Resource.Layout.cell_analytics_live_stats },
            { typeof(AnalyticsSwitchOnCountModel), Resource.Layout.cell_analytics_live_stats },
            { typeof(DarkModeModel), Resource.Layout.cell_dark_mode },
            { typeof(DecimalPlacesModel), Resource.Layout.cell_decimal_places },
            { typeof(DefaultDateRangeModel), Resource.Layout.cell_default_date_range },
            { typeof(DeveloperOptionsModel), Resource.Layout.cell_developer_options },
            { typeof(DeviceModel), Resource.Layout.cell_list_item_horizontal },
            { typeof(EmailAddressModel), Resource.Layout.cell_email_address },
            { typeof(EnergyFeatureModel), Resource.Layout.cell_energy_feature },
            { typeof(EnergyTariffModel), Resource.Layout.cell_edit_text },
            { typeof(EventModel), Resource.Layout.cell_generic_list },
            { typeof(FeatureModel), Resource.Layout.cell_feature },
            { typeof(FirmwareUpdateModel), Resource.Layout.cell_firmware_update },
            { typeof(GenericListModel), Resource.Layout.cell_generic_list },
            { typeof(GroupModel), Resource.Layout.cell_list_item_horizontal },
            { typeof(NamePhoneNumberModel), Resource.Layout.cell_name_phone_number },
            { typeof(PasswordModel), Resource.Layout.cell_password },
            { typeof(SelectDeviceColorModel), Resource.Layout.cell_select_color },
            { typeof(SelectGroupColorModel), Resource.Layout.cell_select_color },
            { typeof(SetupAssistanceModel), Resource.Layout.cell_edit_text },
            { typeof(TextInputModel), Resource.Layout.cell_edit_text },
            { typeof(TimeFormatModel), Resource.Layout.cell_time_format },
            { typeof(ToggleBeepServiceModel), Resource.Layout.cell_toggle_beep_service },
            { typeof(ToggleButtonModel), Resource.Layout.cell_toggle_button },
            { typeof(ToggleOutletSwitchServiceModel), Resource.Layout.cell_toggle_beep_service },
            { typeof(TroubleshootingArticleModel), Resource.Layout.cell_generic_list },
            { typeof(VariantBlacklistModel), Resource.Layout.cell_edit_text },
            { typeof(VerificationCodeModel), Resource.Layout.cell_verification_code },
        };
    }
}
