/*
 * Shows either Wi-Fi networks or device networks held by NetworkService, depending on the Filter
 * passed at navigation. When the user taps one, it is handed to a caller-supplied callback.
 * NetworkService events keep the list current: ScanBegun puts up a searching message, ScanComplete
 * reconciles Data with the service's list on the main thread, and countdown timer ticks copy the
 * service's seconds into CurrentSecond, which rebuilds the countdown and empty-list hints. The
 * handlers attached in AddEventHandlers are detached in RemoveEventHandlers using the same method
 * references.
 */
using System;
using System.Linq;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Models.AndroidOnboarding;
using LorroTro.App.Core.Onboarding;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema.AndroidOnboarding;

namespace LorroTro.App.Core.ViewModels.AndroidOnboarding
{
    public class ChooseWifiViewModel : ListViewModel<WifiModel, ChooseWifiViewModel.NavigationParams>
    {
        /// <summary>
        /// Hides the base nested type with new, and adds the list filter and the selection callback
        /// to the base navigation parameters.
        /// </summary>
        public new class NavigationParams : ListViewModel<WifiModel, NavigationParams>.NavigationParams
        {
            public SelectWifiFilter Filter { get; set; }
            public Action<WifiModel> WifiSelectedCallback { get; set; }
        }

        private int _currentSecond;

        /// <summary>
        /// Ignores unchanged values, so the text is rebuilt only when the number changes; for
        /// example 1 uses the singular format and 5 the plural one. The SearchCountdown setter
        /// raises its own change notification.
        /// </summary>
        public int CurrentSecond
        {
            get { return _currentSecond; }

            set
            {
                if (_currentSecond == value)
                    return;

                _currentSecond = value;

                SearchCountdown = string.Format(_currentSecond == 1 ? Resources.HintSearchingInSecond : Resources.HintSearchingInSeconds, _currentSecond);
                DataEmptyHint = Resources.HintNoDevicesFound + " " + SearchCountdown;
            }
        }

        public SelectWifiFilter Filter
        {
            get;
            private set;
        }

        private string _searchCountdown = string.Empty;

        /// <summary>
        /// Null is stored as an empty string, so the field never holds null and the Equals check
        /// below cannot fail on it.
        /// </summary>
        public string SearchCountdown
        {
            get { return _searchCountdown; }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }

                if (_searchCountdown.Equals(value))
                    return;

                _searchCountdown = value;
                RaisePropertyChanged(() => SearchCountdown);
            }
        }

        /// <summary>
        /// Only Devices gets the choose-device title; any other filter value, including Wifi, gets
        /// the choose-Wifi title.
        /// </summary>
        public override string Title
        {
            get
            {
                switch (Filter)
                {
                    case SelectWifiFilter.Devices:
                        return Resources.TitleChooseDevice;
                    default:
                        return Resources.TitleChooseWifi;
                }
            }
        }

        public Action<WifiModel> WifiSelectedCallback
        {
            get;
            private set;
        }

        #region Event Handlers

        /// <summary>
        /// Both hints are overwritten with the same searching text, and they stay that way until
        /// CurrentSecond takes a different value. If the timer reports the same second again, the
        /// setter returns early and the text is left as it is.
        /// </summary>
        private void NetworkService_ScanBegun(object sender, EventArgs e)
        {
            DataEmptyHint = Resources.MessagingSearchingForDevices;
            SearchCountdown = Resources.MessagingSearchingForDevices;
        }

        private void NetworkService_ScanComplete(object sender, EventArgs e)
        {
            // UpdateCollection is run through InvokeOnMainThread, so Data is changed on the main
            // thread rather than on whichever thread raises ScanComplete.
            InvokeOnMainThread(UpdateCollection);
        }

        /// <summary>
        /// The callback runs before this view model is closed; a null callback is skipped.
        /// </summary>
        public override void OnItemClicked(WifiModel item)
        {
            base.OnItemClicked(item);
            WifiSelectedCallback?.Invoke(item);

            NavigationService.Close(this);
        }

        /// <summary>
        /// Ticks that arrive while the service's timer is disabled are ignored.
        /// </summary>
        private void ScanCountdownTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (NetworkService.ScanCountdownTimer.Enabled)
            {
                CurrentSecond = NetworkService.CurrentSecond;
            }
        }

        #endregion Event Handlers

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            // Listen for network scan completion before trying to search for networks
            NetworkService.ScanBegun += NetworkService_ScanBegun;
            NetworkService.ScanComplete += NetworkService_ScanComplete;

            // Update UI counter to show how soon the next scan will occur
            NetworkService.ScanCountdownTimer.Elapsed += ScanCountdownTimer_Elapsed;
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            // Stop listening for network scan events
            NetworkService.ScanBegun -= NetworkService_ScanBegun;
            NetworkService.ScanComplete -= NetworkService_ScanComplete;

            // Stop updating the UI counter
            NetworkService.ScanCountdownTimer.Elapsed -= ScanCountdownTimer_Elapsed;
        }

        /// <summary>
        /// DataEmptyHint is set after CurrentSecond, so the plain no-devices hint replaces the
        /// countdown version until the second changes. If the service reports 0, the setter returns
        /// early because the field already holds 0, and SearchCountdown stays empty.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
            CurrentSecond = NetworkService.CurrentSecond;
            DataEmptyHint = Resources.HintNoDevicesFound;
            LoadingHint = Resources.MessagingSearchingForDevices;
        }

        public override void Prepare(NavigationParams parameter)
        {
            base.Prepare(parameter);

            Filter = parameter.Filter;

            WifiSelectedCallback = parameter.WifiSelectedCallback;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            NetworkService.NotifyUserForDeviceFound = false;

            UpdateCollection();
        }

        /// <summary>
        /// Reconciles Data with the service list by SSID and keeps existing model instances. For
        /// example, with Data A,B and source B,C: A is removed, B gets its WifiInformation
        /// replaced, and a model for C is appended. If a source SSID appears twice, one model is
        /// kept, holding the later entry.
        /// </summary>
        private void UpdateCollection()
        {
            System.Collections.Generic.IList<WifiItem> deviceSsids;
            switch (Filter)
            {
                case SelectWifiFilter.Devices:
                    deviceSsids = NetworkService.LorroTroNetworks;
                    break;
                case SelectWifiFilter.Wifi:
                    deviceSsids = NetworkService.WifiNetworks;
                    break;
                default:
                    return;
            }

            // ToArray takes a snapshot, so removals do not change Data while it is being
            // enumerated.
            var itemsToRemove = Data.Where(d => !deviceSsids.Any(s => s.SSID.Equals(d.WifiInformation.SSID))).ToArray();
            if (itemsToRemove.Length > 0)
            {
                foreach (var item in itemsToRemove)
                {
                    Data.Remove(item);
                }
            }

            foreach (var network in deviceSsids)
            {
                var deviceModel = Data.FirstOrDefault(d => network.SSID.Equals(d.WifiInformation.SSID));

                if (deviceModel == null)
                {
                    deviceModel = new WifiModel();
                    Data.Add(deviceModel);
                }

                deviceModel.WifiInformation = network;
            }

            // IsDataEmpty is raised explicitly after the add and remove calls.
            RaisePropertyChanged(() => IsDataEmpty);
        }
    }
}
