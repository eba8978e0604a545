using System.Linq;
using System.Threading.Tasks;
using LorroTro.Api.Authentication;
using LorroTro.Api.Scopes;
using LorroTro.App.Client.Personalization;
using LorroTro.App.Data.Entities;
using LorroTro.DeviceFramework;
using LorroTro.EventFramework.Entities;
using DeviceServiceEntity = LorroTro.App.Data.Entities.DeviceServiceEntity;
using ExtendedCharacteristic = LorroTro.App.Extended.DeviceFramework.Characteristic;

namespace LorroTro.App.Client
{
    /// <summary>
    /// Holds the signed-in user and keeps that user's device entities in step with realtime events.
    /// </summary>
    public class BaseAppClient : ClientCore, IBaseAppClient
    {
        private readonly PersonalizationService _personalizationService = new PersonalizationService();

        /// <summary>
        /// The user that is signed in for the app session
        /// </summary>
        public UserEntity ActiveUser
        {
            get { return _activeUser; }
            set
            {
                // Once the user is cleared, events are no longer applied, since the handler would
                // dereference ActiveUser.
                if (value == null)
                {
                    EventClient.Received -= EventClient_Received;
                }
                // The field must be set before the next two calls, because both read ActiveUser
                // and return early on null.
                _activeUser = value;
                AdjustUserProperties();
                SetupActiveUser();
            }
        }
        private UserEntity _activeUser = null;


        /// <summary>
        /// The default amount of results web services return per page
        /// </summary>
        public int ItemsPerPage => 30;

        /// <summary>
        /// The service used to handle retrieving greeting strings and setting group area images
        /// </summary>
        public IPersonalizationService PersonalizationService => _personalizationService;


        /// <summary>
        /// Stores the refreshed credentials on the user and saves them, so the next session
        /// deserializes the new tokens instead of the old ones.
        /// </summary>
        private async void Authentication_Reauthorized(object sender, System.EventArgs e)
        {
            ActiveUser.Authentication = ApiClient.Authentication.Serialize();
            await AppClient.Users.SaveUserAsync(ActiveUser).ConfigureAwait(false);
        }

        private void EventClient_Received(object sender, Api.EventReceivedEventArgs e)
        {
            // Events for devices not in the user's list are dropped, as are unknown services or
            // characteristics below.
            var device = ActiveUser.Devices.FirstOrDefault(d => d.UUID == e.Event.ResourceUUID);
            if (device == null)
            {
                return;
            }
            // Any other event payload type leaves the device unchanged.
            switch (e.Event.Data)
            {
                case DeviceCharacteristicChangeEntity obj:
                    DeviceServiceEntity service = device.Services.FirstOrDefault(s => s.UUID == obj.ServiceUUID);
                    if (service == null)
                    {
                        return;
                    }
                    DeviceServiceCharacteristicEntity characteristic = service.Characteristics.FirstOrDefault(c => c.UUID == obj.CharacteristicUUID);
                    if (characteristic == null)
                    {
                        return;
                    }
                    characteristic.Value = Characteristic.ValueToRawValue(obj.NewValue);
                    // The name is rederived from the new value's type code, so it follows a change
                    // of value type.
                    characteristic.CharacteristicName = Characteristic.TypeCodeToName(ExtendedCharacteristic.TypeCodeFromValue(obj.NewValue));
                    break;
                case DeviceStatusEntity obj:
                    device.IsOnline = obj.NewState;
                    break;
                case DeviceUpgradeProgressEntity obj:
                    device.FirmwareUpdateProgress = obj.Progress;
                    break;
            }
        }

        private void AdjustUserProperties()
        {
            // Adjust any user properties if necessary
            if (ActiveUser == null)
            {
                return;
            }
            // Prior enum value for DarkModeStyle has been removed, so set it to the next closest one if necessary
            if (ActiveUser.Settings != null && ActiveUser.Settings.DarkModeStyle == Data.Schema.DarkModeStyle.OledDarkWithDynamicColor)
            {
                // Maps a stored style that is no longer offered onto the closest remaining one.
                ActiveUser.Settings.DarkModeStyle = Data.Schema.DarkModeStyle.DarkWithDynamicColor;
            }
        }

        private void SetupActiveUser()
        {
            if (ActiveUser == null)
            {
                return;
            }
            // We're working with a particular user
            if (ApiClient.Authentication == null)
            {
                // Only built when no authentication exists yet; LorroTroClientId and
                // LorroTroClientSecret must be set before a user is assigned.
                ApiClient.Authentication = new OAuth2Authentication(LorroTroClientId, LorroTroClientSecret);
                ApiClient.Authentication.Deserialize(ActiveUser.Authentication);
            }
            // Set the event subscription scope if the user event scope hasn't been created, or
            // still holds another token, e.g. that of a user who signed out
            if (EventClient.Scope == null || EventClient.Scope.AccessToken != (ApiClient.Authentication as OAuth2Authentication)?.AccessToken)
            {
                // The scope comes only from an OAuth2 access token; other authentication types
                // leave the scope unset and nothing is subscribed.
                if (ApiClient.Authentication is OAuth2Authentication oauthAuthentication)
                {
                    EventClient.Scope = new OAuth2Scope(oauthAuthentication.AccessToken);
                    EventClient.Subscribe();
                }
            }
            // Removed first, so assigning a user again does not add the handlers twice.
            EventClient.Received -= EventClient_Received;
            EventClient.Received += EventClient_Received;
            // By this point Authentication is non-null, because the step above creates it when
            // missing.
            ApiClient.Authentication.Reauthorized -= Authentication_Reauthorized;
            ApiClient.Authentication.Reauthorized += Authentication_Reauthorized;
        }
    }
}
