using LorroTro.Api.Private;
using LorroTro.App.Extended.EventClient;

namespace LorroTro.App.Client
{
    /// <summary>
    /// The base class for any client object
    /// </summary>
    public class ClientCore
    {
        /// <summary>
        /// Cliend ID for connecting to LorroTro Cloud Services
        /// </summary>
        public static string LorroTroClientId { get; set; }

        /// <summary>
        /// Client secret for connecting to LorroTro Cloud Services
        /// </summary>
        public static string LorroTroClientSecret { get; set; }

        /// <summary>
        /// The HTTP client used to make API operations
        /// </summary>
        public static PrivateApiClient ApiClient { get; set; }

        /// <summary>
        /// The websocket client used to make real-time event operations
        /// </summary>
        public static ExtendedEventClient EventClient { get; set; }

        /// <summary>
        /// The API client this object belongs to
        /// </summary>
        public static AppClient AppClient { get; set; }
    }
}
