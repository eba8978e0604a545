/*
 * Analytics contract: log named events with any number of string pairs, set user properties, and
 * set the user's UUID.
 */
using System.Collections.Generic;

namespace LorroTro.App.Core.Services
{
    public interface IAnalyticsService
    {
        #region Methods

        void LogEvent(string eventName, params KeyValuePair<string, string>[] data);

        void SetUserProperty(string propertyName, string value);

        void SetUserUUID();

        #endregion
    }
}
