using System.Threading.Tasks;
using System;
using LorroTro.App.Core.Onboarding;

namespace LorroTro.App.Core.Services
{
    /// <summary>
    /// Joins a device or home Wi-Fi during onboarding. RetryCount and RetryDelay control how many
    /// attempts are made and how far apart.
    /// </summary>
    public interface IOnboardingService
    {
        #region Properties

        string CurrentSSID { get; }

        bool IsMobileDataEnabled { get; }

        int RetryCount { get; set; }

        TimeSpan RetryDelay { get; set; }        

        #endregion

        #region Methods

        Task<bool> ConnectToWifiAsync(WifiItem wifiItem);

        /// <summary>
        /// The flag selects whether the connection being checked is a LorroTro one.
        /// </summary>
        Task<bool> VerifyConnectionAsync(bool isLorroTro);

        #endregion
    }
}
