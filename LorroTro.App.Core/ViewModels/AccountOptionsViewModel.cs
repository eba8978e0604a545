/*
 * Shows a fixed menu of account options, each entry tagged with a string key in its Data, and
 * routes each tap by that key. Prepare builds the menu once. ViewAppearing then adds or removes
 * the developer entry to match the active user's setting each time the view shows. A tap either
 * opens a dedicated screen directly or gathers one or more setting models. Those models go to
 * EditAccountOptionsViewModel together with the tapped entry's title.
 */
using System.Collections.Generic;
using System.Linq;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Core.ViewModels
{
    public class AccountOptionsViewModel : ListViewModel<GenericListModel>
    {

        #region Constants

        /// <summary>
        /// These keys are written into each entry's Data by GenerateAccountOptions and
        /// AddOrRemoveDeveloperOptions, then matched exactly in OnItemClicked's switch, so a key
        /// changed in one place must match in the others.
        /// </summary>
        public const string AboutAppID = "about_app";
        public const string ActiveLoginsID = "active_logins";
        public const string DeveloperOptionsID = "developer_options";
        public const string DisplayID = "display_id";
        public const string EnergyID = "energy";
        public const string FeedbackAndSupportID = "feedback_and_support";
        public const string FirmwareUpdatesID = "firmware_updates";
        public const string ProfileID = "profile";
        public const string SetupAssistanceID = "setup_assistance";

        #endregion

        #region Methods

        public override void OnItemClicked(GenericListModel item)
        {
            base.OnItemClicked(item);

            // Entries whose Data is null or not a string are ignored after the base handling has
            // run.
            var id = item.Data as string;

            if (id == null)
            {
                return;
            }

            // For the keys that navigate directly this list stays empty, so the check below skips
            // the edit screen.
            var collection = new List<BaseModel>();

            switch (id)
            {
                case ProfileID:
                    NavigationService.Navigate<ProfileViewModel>();
                    break;

                case ActiveLoginsID:
                    NavigationService.Navigate<ActiveLoginsViewModel>();
                    break;

                // The models are added in the order the edit screen receives them in Items, here
                // dark mode first and then time format.
                case DisplayID:
                    collection.Add(new DarkModeModel());
                    collection.Add(new TimeFormatModel());

                    break;

                case EnergyID:
                    collection.Add(new EnergyTariffModel());
                    collection.Add(new DefaultDateRangeModel());
                    collection.Add(new DecimalPlacesModel());

                    break;

                case FirmwareUpdatesID:
                    NavigationService.Navigate<FirmwareUpdatesViewModel>();

                    break;

                case SetupAssistanceID:
                    collection.Add(new SetupAssistanceModel());

                    break;

                case FeedbackAndSupportID:
                    NavigationService.Navigate<AppSupportViewModel>();

                    break;

                case DeveloperOptionsID:
                    collection.Add(new DeveloperOptionsModel());
                    collection.Add(new VariantBlacklistModel());

                    break;

                case AboutAppID:
                    NavigationService.Navigate<AboutAppViewModel>();

                    break;

                // Unknown keys do nothing, and return before the edit-screen navigation is
                // reached.
                default:
                    return;
            }

            // Only Display, Energy, Setup Assistance and Developer Options fill the list, so only
            // they reach the edit screen.
            if (collection.Count == 0)
            {
                return;
            }

            // The edit screen's title is the tapped entry's title. For example, tapping Energy
            // passes its title with three models: tariff, date range and decimal places.
            var parameters = new EditAccountOptionsViewModel.NavigationParams
            {
                Items = collection.ToArray(),
                Title = item.Title
            };

            NavigationService.Navigate<EditAccountOptionsViewModel, EditAccountOptionsViewModel.NavigationParams>(parameters);
        }

        /// <summary>
        /// The developer entry is not built here; ViewAppearing adds it afterwards, so it sits
        /// after About App at the end of the list.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            Title = Resources.TitleAccountOptions;
            GenerateAccountOptions();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            AddOrRemoveDeveloperOptions();
        }

        /// <summary>
        /// Keeps the developer entry in step with the setting without creating duplicates. For
        /// example, with the setting on and eight entries, one developer entry is appended as the
        /// ninth; later appearances find it and add nothing; once the setting is off, the next
        /// appearance removes it.
        /// </summary>
        private void AddOrRemoveDeveloperOptions()
        {
            if (ActiveUser.Settings.DeveloperOptionsEnabled)
            {
                // All is true when no entry carries the developer key, including when Data is
                // empty, so the entry is added only if it is absent.
                if (Data.All(d =>
                {
                    var dataString = d.Data as string;
                    return dataString == null || !dataString.Equals(DeveloperOptionsID);
                }))
                {
                    Data.Add(new GenericListModel
                    {
                        Title = Resources.TitleDeveloperOptions,
                        Description = Resources.MessageDeveloperOptionsDescription,
                        Icon = Icon.DeveloperMode,
                        Data = DeveloperOptionsID
                    });
                }
            }

            if (!ActiveUser.Settings.DeveloperOptionsEnabled)
            {
                // FirstOrDefault yields null when the entry is not present, and the null check
                // below then skips the removal.
                var item = Data.FirstOrDefault(d =>
                {
                    var dataString = d.Data as string;
                    return dataString != null && dataString.Equals(DeveloperOptionsID);
                });

                if (item != null)
                {
                    Data.Remove(item);
                }
            }
        }

        /// <summary>
        /// Appends the eight standard entries in the order shown, each keyed by one of the
        /// constants above.
        /// </summary>
        private void GenerateAccountOptions()
        {
            Data.Add(new GenericListModel
            {
                Title = Resources.TitleProfile,
                Description = Resources.MessageProfileDescription,
                Icon = Icon.AccountCircle,
                Data = ProfileID
            });

            Data.Add(new GenericListModel
            {
                Title = Resources.TitleActiveLogins,
                Description = Resources.MessageActiveLoginsDescription,
                Icon = Icon.Extension,
                Data = ActiveLoginsID
            });

            Data.Add(new GenericListModel
            {
                Title = Resources.TitleDisplay,
                Description = Resources.MessageDisplayDescription,
                Icon = Icon.Brightness,
                Data = DisplayID
            });

            Data.Add(new GenericListModel
            {
                Title = Resources.TitleEnergy,
                Description = Resources.MessageEnergyDescription,
                Icon = Icon.EnergyBolt,
                Data = EnergyID
            });

            Data.Add(new GenericListModel
            {
                Title = Resources.TitleFirmwareUpdates,
                Description = Resources.MessageFirmwareUpdatesDescription,
                Icon = Icon.SystemUpdate,
                Data = FirmwareUpdatesID
            });

            Data.Add(new GenericListModel
            {
                Title = Resources.TitleSetupAssistance,
                Description = Resources.MessageSetupAssistanceDescription,
                Icon = Icon.Wifi,
                Data = SetupAssistanceID
            });

            Data.Add(new GenericListModel
            {
                Title = Resources.TitleFeedbackAndSupport,
                Description = Resources.MessageFeedbackAndSupportDescription,
                Icon = Icon.ContactSupport,
                Data = FeedbackAndSupportID
            });

            Data.Add(new GenericListModel
            {
                Title = Resources.TitleAboutApp,
                Description = Resources.MessageAboutAppDescription,
                Icon = Icon.DeviceInfo,
                Data = AboutAppID
            });
        }

        #endregion

    }
}
