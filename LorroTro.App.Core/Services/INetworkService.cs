/*
 * Scans asynchronously for Wi‑Fi networks, returning WifiItem results, and exposes the interval to
 * use between scans.
 */
using System.Threading.Tasks;
using System;
using LorroTro.App.Core.Onboarding;

namespace LorroTro.App.Core.Services
{
    public interface INetworkService
    {
        #region Properties

        TimeSpan ScanInterval { get; }

        #endregion

        #region Methods

        Task<WifiItem[]> ScanForNetworksAsync();

        #endregion
    }
}
