// Stand-in for the maker's cloud client package: errors, paging, schema, authentication and the real-time event client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.Api.Cloud;
using LorroTro.Api.Scopes;
using LorroTro.EventFramework;
using Newtonsoft.Json;

namespace LorroTro.Api
{
    /// <summary>One error the cloud reports.</summary>
    public class ApiError
    {
        public string Message { get; set; }
    }

    /// <summary>A refused cloud call; the first error says why in a sentence.</summary>
    public class ApiException : Exception
    {
        /// <summary>Creates the exception with one error.</summary>
        public ApiException(string message) : base(message) => Errors = new[] { new ApiError { Message = message } };

        public ApiError[] Errors { get; }
    }

    /// <summary>Where the next page of a scan starts; null asks for the first page.</summary>
    public class Cursor
    {
        internal long Before { get; set; }
    }

    /// <summary>One page of a scan, newest first, and the cursor of the next page.</summary>
    public class ScanResult<T>
    {
        public Cursor Cursor { get; set; }
        public IEnumerable<T> Entities { get; set; }
    }

    /// <summary>Event arguments carrying one real-time event.</summary>
    public class EventReceivedEventArgs : EventArgs
    {
        public EventReceivedEventArgs(ResourceEvent @event) => Event = @event;

        public ResourceEvent Event { get; }
    }

    /// <summary>Real-time events of the signed-in user's devices.</summary>
    public class EventClient
    {
        private static readonly List<EventClient> _subscribed = new List<EventClient>();
        private readonly List<string> _selectors = new List<string>();
        private LorroTroCloud _cloud;
        private Guid _session;

        /// <summary>Creates a client for the app's key and secret.</summary>
        public EventClient(string apiKey, string apiSecret)
        {
        }

        /// <summary>The user the events are for.</summary>
        public OAuth2Scope Scope { get; set; }

        /// <summary>Raised for each event that a subscription selects.</summary>
        public event EventHandler<EventReceivedEventArgs> Received;

        /// <summary>Subscribes to events such as "device:*.*" (resource type, resource or *, event type or *).</summary>
        public Task SubscribeAsync(string selector)
        {
            var cloud = LorroTroCloud.Current;
            lock (cloud.Gate)
            {
                var session = cloud.FindSession(Scope?.AccessToken);
                if (session == null)
                {
                    return Task.FromException(new ApiException("The event scope does not belong to a signed-in user."));
                }
                _cloud = cloud;
                _session = session.UUID;
            }
            lock (_subscribed)
            {
                _selectors.Add(selector);
                if (!_subscribed.Contains(this))
                {
                    _subscribed.Add(this);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>Hands an event of a device of <paramref name="owner"/> to every subscription that selects it.</summary>
        internal static void Deliver(LorroTroCloud cloud, Guid owner, ResourceEvent e)
        {
            EventClient[] clients;
            lock (_subscribed)
            {
                clients = _subscribed.Where(c => c._cloud == cloud && c._selectors.Any(s => Selects(s, e))).ToArray();
            }
            foreach (var client in clients.Where(c => cloud.SessionUser(c._session) == owner))
            {
                client.Received?.Invoke(client, new EventReceivedEventArgs(e));
            }
        }

        private static bool Selects(string selector, ResourceEvent e)
        {
            var parts = selector.Split(':', '.');
            return parts.Length == 3 && parts[0] == "device"
                && (parts[1] == "*" || parts[1] == e.ResourceUUID.ToString())
                && (parts[2] == "*" || parts[2] == e.Type);
        }
    }
}

namespace LorroTro.Api.Schema
{
    /// <summary>Week days a timer repeats on; None = once.</summary>
    [Flags]
    public enum TimerRepetition
    {
        None = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64
    }

    /// <summary>Bucket size of energy history.</summary>
    public enum HistoricalGrouping
    {
        Hourly,
        Daily
    }
}

namespace LorroTro.Api.Scopes
{
    /// <summary>Events scoped to the user of an access token.</summary>
    public class OAuth2Scope
    {
        /// <summary>Creates the scope of <paramref name="accessToken"/>.</summary>
        public OAuth2Scope(string accessToken) => AccessToken = accessToken;

        public string AccessToken { get; }
    }
}

namespace LorroTro.Api.Authentication
{
    /// <summary>Credentials a client sends with user calls.</summary>
    public abstract class ApiAuthentication
    {
        /// <summary>Raised when the cloud has renewed the tokens.</summary>
        public event EventHandler Reauthorized;

        /// <summary>The tokens as a string to store.</summary>
        public abstract string Serialize();

        /// <summary>Restores the tokens from <see cref="Serialize"/>'s string.</summary>
        public abstract void Deserialize(string value);

        internal void OnReauthorized() => Reauthorized?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>OAuth2 access and refresh token of the app's client.</summary>
    public class OAuth2Authentication : ApiAuthentication
    {
        /// <summary>Creates empty credentials for the client.</summary>
        public OAuth2Authentication(string clientId, string clientSecret)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
        }

        /// <summary>Creates credentials holding the tokens of a login.</summary>
        public OAuth2Authentication(string clientId, string clientSecret, string accessToken, string refreshToken) : this(clientId, clientSecret)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        public string ClientId { get; }
        public string ClientSecret { get; }
        public string AccessToken { get; internal set; }
        public string RefreshToken { get; internal set; }

        /// <inheritdoc/>
        public override string Serialize() => JsonConvert.SerializeObject(new[] { AccessToken, RefreshToken });

        /// <inheritdoc/>
        public override void Deserialize(string value)
        {
            var tokens = value == null ? new string[2] : JsonConvert.DeserializeObject<string[]>(value);
            AccessToken = tokens[0];
            RefreshToken = tokens[1];
        }
    }
}
