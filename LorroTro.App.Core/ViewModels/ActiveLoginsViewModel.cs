/*
 * Lists the user's active OAuth logins, one entry per login keyed by its Guid, and lets the user
 * expire one. A tap opens an action sheet, and its expire action shows a confirmation alert.
 * Confirming calls ExpireLogin, which wraps ExpireLoginAsync in a loading indicator.
 * ExpireLoginAsync calls the API, reloads the page and logs an analytics event.
 * LoadInitialPageAsync fetches the logins and merges them into Data on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;
using LorroTro.Api.Entities;
using LorroTro.Api.Private.Entities;

namespace LorroTro.App.Core.ViewModels
{
    public class ActiveLoginsViewModel : RefreshableListViewModel<GenericListModel>
    {

        #region Methods

        public override void OnItemClicked(GenericListModel item)
        {
            base.OnItemClicked(item);

            // Only entries whose Data is a Guid react; the bound uuid is captured by the action
            // sheet callback.
            if (!(item.Data is Guid uuid))
            {
                return;
            }

            var config = new ActionSheetConfig
            {
                Title = Resources.TitleChooseAction,
                CancelButtonText = Resources.ActionCancel
            };

            config.Items.Add(new ActionSheetItem
            {
                Text = Resources.ActionExpireLogin,
                ClickAction = () =>
                {
                    RequestExpireLoginConfirmation(uuid);
                }
            });

            MessagingService.ActionSheet(config);
        }

        /// <summary>
        /// Returns void so it can serve directly as the alert's OK callback. The loading indicator
        /// is hidden whatever the outcome, and the snackbar shows only when RunTaskAsync reports
        /// success.
        /// </summary>
        public async void ExpireLogin(Guid loginUuid)
        {
            MessagingService.ShowLoading(Resources.MessagingExpiringLogin);

            var successful = await RunTaskAsync(() => ExpireLoginAsync(loginUuid)).ConfigureAwait(false);

            MessagingService.HideLoading();

            if (successful)
            {
                MessagingService.Snackbar(Resources.MessageExpireLoginSuccess);
            }
        }

        public async Task ExpireLoginAsync(Guid loginUuid)
        {
            await ApiClient.Users.ExpireActiveLoginAsync(loginUuid).ConfigureAwait(false);

            // The reload and the analytics event are reached only if the API call completes
            // without throwing.
            LoadInitialPage();

            AnalyticsService.LogEvent("delete", new[]
            {
                new KeyValuePair<string, string>("target", "Login"),
                new KeyValuePair<string, string>("target_uuid", loginUuid.ToString())
            });
        }

        public override async Task LoadInitialPageAsync()
        {
            var activeLogins = await ApiClient.Users.GetActiveLoginsAsync().ConfigureAwait(false);

            // UpdateCollection changes Data, so it is marshalled to the main thread after the
            // fetch.
            InvokeOnMainThread(() => UpdateCollection(activeLogins));
        }

        public void RequestExpireLoginConfirmation(Guid loginUuid)
        {
            var config = new AlertConfig
            {
                Title = Resources.TitleConfirmExpireLogin,
                Message = Resources.MessageConfirmExpireLogin,
                OkButtonText = Resources.ActionExpire,
                CancelButtonText = Resources.ActionCancel,
                OkButtonClickAction = () => ExpireLogin(loginUuid)
            };

            MessagingService.Alert(config);
        }

        public override void Prepare()
        {
            base.Prepare();

            LoadingHint = Resources.MessagingLoadingActiveLogins;
            DataEmptyHint = Resources.HintNothingToDisplay;
            Title = Resources.TitleActiveLogins;
        }

        /// <summary>
        /// Merges the fetched logins into Data instead of rebuilding it. For example, if Data holds
        /// A and B and the API returns B and C, then A is removed, B keeps its entry with a
        /// refreshed title, and C is appended at the end. Entries whose Data is not a Guid are left
        /// alone.
        /// </summary>
        private void UpdateCollection(IEnumerable<OAuthAccessEntity> activeLogins)
        {
            // ToArray takes a snapshot of the entries to remove, so Data is not changed while the
            // query over it is still being enumerated.
            var removedLogins = Data.Where(d =>
            {
                if (!(d.Data is Guid uuid))
                {
                    return false;
                }

                return !activeLogins.Any(s => s.UUID == uuid);
            }).ToArray();

            if (removedLogins.Length > 0)
            {
                foreach (var model in removedLogins)
                {
                    Data.Remove(model);
                }
            }

            foreach (var login in activeLogins)
            {
                var model = Data.FirstOrDefault(d =>
                {
                    if (!(d.Data is Guid uuid))
                    {
                        return false;
                    }

                    return uuid == login.UUID;
                });

                if (model == null)
                {
                    model = new GenericListModel
                    {
                        Data = login.UUID
                    };

                    Data.Add(model);
                }

                // Title and icon are set for both new and existing entries, so a renamed
                // application shows its current name.
                model.Title = login.OAuthApplicationName;
                model.Icon = Icon.Extension;
            }
        }

        #endregion

    }
}
