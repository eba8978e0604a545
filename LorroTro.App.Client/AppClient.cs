using LorroTro.App.Client.Operations;
using LorroTro.Api.Private;
using LorroTro.App.Extended.EventClient;

namespace LorroTro.App.Client
{
    /// <summary>
    /// Provides a client instance for interacting with the SmartPlug API for the Android/iPhone/Desktop app experience
    /// </summary>
    public class AppClient : BaseAppClient, IAppClient
    {
        /// <summary>
        /// The account operations
        /// </summary>
        public IAccountOperations Accounts => _accounts;

        /// <summary>
        /// The devices operations
        /// </summary>
        public IDeviceOperations Devices => _devices;

        /// <summary>
        /// The groups operations
        /// </summary>
        public IGroupOperations Groups => _groups;

        /// <summary>
        /// The users operations
        /// </summary>
        public IUserOperations Users => _users;


        /// <summary>
        /// These are created before the constructor body runs, so the shared API and event clients
        /// may not be set yet while they are being constructed.
        /// </summary>
        private readonly AccountOperations _accounts = new AccountOperations();
        private readonly DeviceOperations _devices = new DeviceOperations();
        private readonly GroupOperations _groups = new GroupOperations();
        private readonly UserOperations _users = new UserOperations();

        /// <summary>
        /// Initializes a new instance of the <see cref="AppClient" /> class
        /// </summary>
        /// <param name="apiClient">Uses the specified API client for network connections</param>
        /// <param name="eventClient">Uses the specified realtime events client for network connections</param>
        public AppClient(PrivateApiClient apiClient, ExtendedEventClient eventClient)
        {
            // ApiClient, EventClient and AppClient are static on ClientCore, so these assignments
            // apply to every ClientCore object, and a later AppClient replaces them for all.
            ApiClient = apiClient;
            EventClient = eventClient;
            // PersonalizationService reads the signed-in user through this shared reference.
            AppClient = this;
        }
    }
}
