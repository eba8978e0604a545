/*
 * Joins one Wi-Fi network on newer Android by requesting it from ConnectivityManager with a
 * network specifier built in the constructor. ConnectAsync registers this object as the request
 * callback, starts a one-minute timer and hands back a task. When the timer fires, TryReturnResult
 * compares the onboarding service's current SSID with the wanted one, completes the task with that
 * comparison and unregisters the callback. An instance serves a single attempt, because the
 * completion source is dropped once settled.
 */
using Android.Net;
using Android.Net.Wifi;
using System;
using System.Threading.Tasks;
using LorroTro.App.Core.Onboarding;
using LorroTro.App.Core.Services;

namespace LorroTro.App.Droid.Helper
{
    public class NetworkConfig : ConnectivityManager.NetworkCallback
    {
        #region - - - - - - Properties - - - - - -

        public ConnectivityManager ConnectivityManager => ConnectivityManager.FromContext(Android.App.Application.Context);

        public IOnboardingService OnboardingService { get; }

        #endregion

        #region - - - - - - Fields - - - - - -

        private readonly NetworkRequest _networkRequest;
        private readonly WifiItem _wifiItem;

        private TaskCompletionSource<bool> _taskCompletionSource;
        private readonly System.Timers.Timer _timeoutTimer;

        #endregion

        #region - - - - - - Methods - - - - - -

        #region - - Static - -

        #endregion

        #region - - Instance - -

        #region - - Overrides - -

        public override void OnAvailable(Network network) { }

        public override void OnBlockedStatusChanged(Network network, bool blocked) { }

        public override void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities) { }

        public override void OnLinkPropertiesChanged(Network network, LinkProperties linkProperties) { }

        public override void OnLosing(Network network, int maxMsToLive) { }

        public override void OnLost(Network network) { }

        public override void OnUnavailable() { }

        #endregion

        private void TimeoutTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer is switched off before the check, so TryReturnResult's early return does
            // not apply and the task is settled even when not connected.
            _timeoutTimer.Enabled = false;
            TryReturnResult();
        }

        public Task<bool> ConnectAsync()
        {
            ConnectivityManager.RequestNetwork(_networkRequest, this, (int)TimeSpan.FromMinutes(1).TotalMilliseconds);
            _timeoutTimer.Enabled = true;
            return _taskCompletionSource.Task;
        }

        public NetworkConfig(IOnboardingService onboardingService, WifiItem wifiItem)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            _timeoutTimer = new System.Timers.Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
            _wifiItem = wifiItem;
            _timeoutTimer.Elapsed += TimeoutTimer_Elapsed;

            OnboardingService = onboardingService;

            // A blank or whitespace-only password leaves the specifier without a passphrase, so
            // the request targets an open network; otherwise it is a WPA2 network.
            var networkSpecifierBuilder = new WifiNetworkSpecifier.Builder().SetSsid(wifiItem.SSID);
            if (!string.IsNullOrWhiteSpace(wifiItem.Password))
                networkSpecifierBuilder.SetWpa2Passphrase(wifiItem.Password);

            var networkRequestBuilder = new NetworkRequest
                .Builder()
                .AddTransportType(TransportType.Wifi);

            // Only SSIDs not recognised as LorroTro devices require the Internet capability, so a
            // device's own access point without internet can still match the request.
            var lorroTroDevice = OnboardingUtil.IsLorroTroDevice(wifiItem.SSID);
            if (!lorroTroDevice)
                networkRequestBuilder.AddCapability(NetCapability.Internet);

            networkRequestBuilder.SetNetworkSpecifier(networkSpecifierBuilder.Build());

            _networkRequest = networkRequestBuilder.Build();
        }

        private void TryReturnResult()
        {
            var currentSsid = OnboardingService.CurrentSSID;
            var isConnected = currentSsid.Equals(_wifiItem.SSID);
            // While the timer still runs and the SSID differs, nothing is settled and the callback
            // stays registered.
            if (_timeoutTimer.Enabled && !isConnected)
                return;

            _timeoutTimer.Enabled = false;
            // TrySetResult and the null-conditional keep a second call from throwing once the task
            // has been completed and the field cleared.
            _taskCompletionSource?.TrySetResult(isConnected);
            _taskCompletionSource = null;
            ConnectivityManager.UnregisterNetworkCallback(this);
        }

        #endregion

        #endregion

        #region - - - - - - Properties & Indexers - - - - - -

        #region - - Static - -

        #endregion

        #region - - Instance - -

        #endregion

        #endregion
    }
}
