/*
 * Boots the MvvmCross app. App.Initialize builds the shared clients through AppCore, then
 * registers AppStart, which opens the local database and picks the first screen. AppCore is a
 * static hub that holds those clients, the Wi-Fi scanner and the signed-in user, and it has
 * helpers that turn exceptions into user messages. LorroTroApiKey and LorroTroApiSecret must be
 * set before Initialize runs. AppStart assigns AppCore.NetworkService and the active user, so
 * other code should read them only after start-up navigation.
 */
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;
using LorroTro.Api;
using LorroTro.App.Client;
using LorroTro.App.Extended.EventClient;
using LorroTro.App.Data;
using LorroTro.App.Data.Entities;
using LorroTro.App.Core.Dictionaries;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Services;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Core.ViewModels.AndroidOnboarding;
using LorroTro.App.Core.ViewModels.iOSOnboarding;
using LorroTro.App.Core.Schema;
using LorroTro.Api.Private;
using LorroTro.App.Data.Schema;
using LorroTro.App.Core.Onboarding;
using System.Timers;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Collections.Generic;

namespace LorroTro.App.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            // The clients exist before the app start is registered, so AppStart can set ActiveUser
            // on them.
            AppCore.InitializeClients();

            RegisterCustomAppStart<AppStart>();
        }
    }

    public class AppCore
    {
        /// <summary>
        /// Reads through AppClient, so it works only after InitializeClients.
        /// </summary>
        public static UserEntity ActiveUser => AppClient.ActiveUser;
        public static PrivateApiClient ApiClient { get; private set; }
        public static AppClient AppClient { get; private set; }
        public static ExtendedEventClient EventClient { get; private set; }
        public static NetworkServiceWrapper NetworkService { get; set; }
        public static string LorroTroApiKey { get; set; }
        public static string LorroTroApiSecret { get; set; }

        /// <summary>
        /// Turns an exception into one message and passes it to handler when handler is not null.
        /// API errors, image-load failures and network errors get their own text. Any other
        /// exception, and an API error whose first message is null, falls back to
        /// Resources.ErrorUnknown.
        /// </summary>
        public static void HandleException(Exception exception, Action<string> handler)
        {
            if (exception == null)
            {
                handler?.Invoke(Resources.ErrorUnknown);

                return;
            }

            string errorMessage = null;

            if (exception is ApiException apiException && apiException.Errors != null && apiException.Errors.Length > 0)
            {
                // Only the first API error is shown.
                errorMessage = apiException.Errors[0]?.Message ?? errorMessage;
            }
            else if ((exception is NotSupportedException || exception is SixLabors.ImageSharp.UnknownImageFormatException) &&
                     !string.IsNullOrWhiteSpace(exception.Message) &&
                     exception.Message.StartsWith("image cannot be loaded", StringComparison.CurrentCultureIgnoreCase))
            {
                // Reached only when the message of a NotSupportedException or
                // UnknownImageFormatException starts with "image cannot be loaded", ignoring case.
                // Other messages from those types fall through to the unknown error.
                errorMessage = Resources.ErrorInvalidImage;
            }
            else if (exception is System.Net.WebException || exception is System.Net.Http.HttpRequestException)
            {
                errorMessage = Resources.ErrorNoInternetAccess;                
            }

            // Example: "Device not found" becomes "Device not found.". The unknown-error fallback
            // below skips this step.
            if (errorMessage != null && !errorMessage.EndsWith("."))
            {
                errorMessage += ".";
            }

            handler?.Invoke(errorMessage ?? Resources.ErrorUnknown);
        }

        public static void InitializeClients()
        {
            // AppClient wraps the other two clients, so they must be created first.
            ApiClient = new PrivateApiClient(LorroTroApiKey, LorroTroApiSecret);
            EventClient = new ExtendedEventClient(LorroTroApiKey, LorroTroApiSecret);
            AppClient = new AppClient(ApiClient, EventClient);
        }

        /// <summary>
        /// Returns true when execute completes. After any exception it shows a snackbar through
        /// HandleException and returns false. Because of ConfigureAwait(false), the catch may run
        /// on a thread-pool thread.
        /// </summary>
        public static async Task<bool> RunTaskAsync(Func<Task> execute)
        {
            try
            {
                await execute.Invoke().ConfigureAwait(false);

                return true;
            }
            catch (Exception e)
            {
                HandleException(e, (error) =>
                {
                    var messagingService = Mvx.IoCProvider.Resolve<IMessagingService>();

                    messagingService.Snackbar(error);
                });

                return false;
            }
        }

        /// <summary>
        /// Callers cannot await this method. It saves the settings first and only then copies them
        /// into analytics user properties. Each setting value must exist as a key in its Titles
        /// dictionary.
        /// </summary>
        public static async void SaveUserSettings()
        {
            await AppClient.Users.SaveUserSettingsAsync(ActiveUser.Settings).ConfigureAwait(false);

            var analyticsService = Mvx.IoCProvider.Resolve<IAnalyticsService>();

            analyticsService.SetUserUUID();

            analyticsService.SetUserProperty(UserProperty.DarkModeUserProperty, DarkModeStyleDictionaries.Titles[ActiveUser.Settings.DarkModeStyle]);
            analyticsService.SetUserProperty(UserProperty.DecimalPlacesUserProperty, ActiveUser.Settings.DecimalPlaces.ToString());
            analyticsService.SetUserProperty(UserProperty.DefaultDateRangeUserProperty, EnergyDictionaries.Titles[ActiveUser.Settings.DefaultDateRange]);
            analyticsService.SetUserProperty(UserProperty.EnergyTariffUserProperty, ActiveUser.Settings.EnergyTariff.ToString());
            analyticsService.SetUserProperty(UserProperty.TimeFormatUserProperty, ActiveUser.Settings.UseTwentyFourHourView ? "24 Hour" : "12 Hour");
        }

        internal static List<KeyValuePair<Guid, IDictionary<string, object>>> SavedInstanceStates { get; } = new List<KeyValuePair<Guid, IDictionary<string, object>>>();
    }

    public class AppStart : MvxAppStart
    {
        public AppStart(IMvxApplication application, IMvxNavigationService navigationService)
            : base(application, navigationService)
        {
        }

        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            UserEntity user;

            // The lock covers both migration and query, so no other MainContext work runs while
            // the schema changes.
            using (await MainContext.LockAsync())
            {
                using (var context = new MainContext())
                {
                    await context.Database.MigrateAsync().ConfigureAwait(false);

                    // Eager-loads the user's device and group graph. Devices and Groups are
                    // repeated in each Include because each ThenInclude chain follows a single
                    // path. Users with an empty UUID are skipped, and with several users the first
                    // row returned wins.
                    user = context
                        .Users
                        .Include(u => u.Devices).ThenInclude(d => d.Settings)
                        .Include(u => u.Devices).ThenInclude(d => d.Services).ThenInclude(s => s.Characteristics)
                        .Include(u => u.Groups).ThenInclude(g => g.Settings)
                        .Include(u => u.Groups).ThenInclude(g => g.Items).ThenInclude(i => i.Device)
                        .Include(u => u.Groups).ThenInclude(g => g.Items).ThenInclude(i => i.Service)
                        .Include(u => u.Groups).ThenInclude(g => g.Items).ThenInclude(i => i.Characteristic)
                        .Include(u => u.Settings)
                        .FirstOrDefault(d => d.UUID != Guid.Empty);
                }
            }

            // Its constructor starts Wi-Fi scanning before the first screen opens.
            AppCore.NetworkService = new NetworkServiceWrapper();

            if (user == null)
            {
                await NavigationService.Navigate<LoginViewModel>().ConfigureAwait(false);
            }
            else
            {
                AppCore.AppClient.ActiveUser = user;

                await NavigationService.Navigate<MainViewModel>().ConfigureAwait(false);
            }
        }
    }
}
