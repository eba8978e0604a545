using System.Collections.Generic;
using Android.OS;
using Firebase.Analytics;
using LorroTro.App.Core;
using LorroTro.App.Core.Services;

namespace LorroTro.App.Droid.Services
{
    /// <summary>
    /// Sends the core's events and user properties to Firebase Analytics.
    /// </summary>
    public class AnalyticsService : IAnalyticsService
    {
        #region - - - - - - Properties - - - - - -

        /// <summary>
        /// Firebase's one instance for the app.
        /// </summary>
        public FirebaseAnalytics FirebaseAnalytics => FirebaseAnalytics.GetInstance(Android.App.Application.Context);

        #endregion

        #region - - - - - - Methods - - - - - -

        /// <summary>
        /// Each pair becomes a string parameter of the event.
        /// </summary>
        public void LogEvent(string eventName, params KeyValuePair<string, string>[] data)
        {
            var parameters = new Bundle();
            foreach (var pair in data ?? new KeyValuePair<string, string>[0])
                parameters.PutString(pair.Key, pair.Value);

            FirebaseAnalytics.LogEvent(eventName, parameters);
        }

        /// <summary>
        /// A null value clears the property.
        /// </summary>
        public void SetUserProperty(string propertyName, string value)
        {
            FirebaseAnalytics.SetUserProperty(propertyName, value);
        }

        /// <summary>
        /// The active user's UUID becomes the analytics user id; with no active user it is cleared.
        /// </summary>
        public void SetUserUUID()
        {
            FirebaseAnalytics.SetUserId(AppCore.ActiveUser?.UUID.ToString());
        }

        #endregion
    }
}
