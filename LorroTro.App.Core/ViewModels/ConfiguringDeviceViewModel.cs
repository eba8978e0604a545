/*
 * Runs a step-by-step flow that sets up a Wi-Fi device and registers it with the cloud, and drives
 * a single screen that shows its progress. The flow checks the setup data and joins the device's
 * own network. For some devices it rewrites their cloud host, then writes the user's Wi-Fi
 * credentials to the device and rejoins the user's network. It then finds the device on that
 * network, registers it through the API and fetches the resulting device record. Steps share state
 * through the scanned device, device UUID and device fields. Prepare must run before ViewAppearing
 * or RunOnboarding, because it builds the button commands and copies the Wi-Fi data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using LorroTro.Api.Entities;
using LorroTro.Api.Private.Entities;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Onboarding;
using LorroTro.App.Core.Schema;
using LorroTro.App.Data.Entities;
using LorroTro.DeviceSdk;
using LorroTro.DeviceSdk.Cloud;
using LorroTro.DeviceSdk.Connectivity;
using LorroTro.DeviceSdk.Discovery;
using LorroTro.DeviceSdk.Discovery.Scanners;
using System.Net.NetworkInformation;
using System.Net;
using DeviceEntity = LorroTro.App.Data.Entities.DeviceEntity;
using Resources = LorroTro.App.Core.Properties.Resources;

#pragma warning disable RCS1090

namespace LorroTro.App.Core.ViewModels
{
    /// <summary>
    /// View model for the configuring screen. One main button, whose command is swapped as the flow
    /// moves on, plus a title, subtitle, icon and progress flag, make up the whole visible state.
    /// </summary>
    public class ConfiguringDeviceViewModel : BaseViewModel<ConfiguringDeviceViewModel.NavigationParams>
    {
        #region Constructors

        public ConfiguringDeviceViewModel()
        {
        }

        #endregion

        #region Classes

        /// <summary>
        /// Carries the screen's input. Prepare(NavigationParams) copies each value into this view
        /// model.
        /// </summary>
        public class NavigationParams
        {
            #region Properties

            public WifiItem DeviceWifi { get; set; }

            /// <summary>
            /// When true, ViewAppearing starts onboarding once without waiting for the user to
            /// press the main button.
            /// </summary>
            public bool StartImmediately { get; set; }

            public WifiItem UserWifi { get; set; }

            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only in Prepare(NavigationParams). Its SSID picks which steps run in
        /// ConstructOnboardingTasks, and its BSSID is read by ConfigureDeviceAsync.
        /// </summary>
        public WifiItem DeviceWifiInfo { get; private set; }

        /// <summary>
        /// Each step sets its own icon as its first action, so the icon always shows the step now
        /// running. RunOnboarding switches it to a check mark on success.
        /// </summary>
        public Schema.Icon Icon
        {
            get
            {
                return this._icon;
            }
            set
            {
                if (this._icon == value)
                {
                    return;
                }

                this._icon = value;
                // Raising the change only when the value differs keeps bound views from refreshing
                // on repeated sets by the same step.
                this.RaisePropertyChanged(() => this.Icon);
            }
        }

        /// <summary>
        /// Guard against overlapping runs. RunOnboarding sets it true at the start and false on
        /// failure or on completion; no change notification is raised for it.
        /// </summary>
        public bool IsSetupInProgress { get; private set; }

        /// <summary>
        /// The main button's action. It points at one of the four commands created in Prepare:
        /// begin, cancel, back or finish.
        /// </summary>
        public IMvxCommand MainButtonClickCommand
        {
            get
            {
                return this._mainButtonClickCommand;
            }
            set
            {
                if (this._mainButtonClickCommand == value)
                {
                    return;
                }

                this._mainButtonClickCommand = value;
                this.RaisePropertyChanged(() => this.MainButtonClickCommand);
            }
        }

        public string MainButtonText
        {
            get
            {
                return this._mainButtonText;
            }
            set
            {
                // Null is turned into an empty string, so the field never becomes null and the
                // Equals call below never runs on a null field.
                if (value == null)
                {
                    value = string.Empty;
                }

                if (this._mainButtonText.Equals(value))
                {
                    return;
                }

                this._mainButtonText = value;
                this.RaisePropertyChanged(() => this.MainButtonText);
            }
        }

        public string OnboardingSubtitle
        {
            get
            {
                return this._subtitle;
            }
            set
            {
                // Same null rule as MainButtonText, so the subtitle field always holds a string.
                if (value == null)
                {
                    value = string.Empty;
                }

                if (this._subtitle.Equals(value))
                {
                    return;
                }

                this._subtitle = value;
                this.RaisePropertyChanged(() => this.OnboardingSubtitle);
            }
        }

        public string OnboardingTitle
        {
            get
            {
                return this._onboardingTitle;
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }

                if (this._onboardingTitle.Equals(value))
                {
                    return;
                }

                this._onboardingTitle = value;
                this.RaisePropertyChanged(() => this.OnboardingTitle);
            }
        }

        /// <summary>
        /// Number of attempts made by each retry loop in the steps. With the default 5 and
        /// RetryDelay of 5 seconds, a loop that fails every time spends about 25 seconds in delays
        /// alone, on top of each attempt's own time.
        /// </summary>
        public int RetryCount { get; set; } = 5;

        /// <summary>
        /// Pause after each failed attempt in the retry loops. It is also the polling interval
        /// while ConnectToWifiAsync waits for the user to join a network.
        /// </summary>
        public TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(5);

        public bool ShowMainButton
        {
            get
            {
                return this._showMainButton;
            }
            set
            {
                if (this._showMainButton == value)
                {
                    return;
                }

                this._showMainButton = value;
                this.RaisePropertyChanged(() => this.ShowMainButton);
            }
        }

        public bool ShowProgress
        {
            get
            {
                return this._showProgress;
            }
            set
            {
                if (this._showProgress == value)
                {
                    return;
                }

                this._showProgress = value;
                this.RaisePropertyChanged(() => this.ShowProgress);
            }
        }

        public TimeSpan StepDelay { get; set; } = TimeSpan.FromSeconds(5);

        public WifiItem UserWifiInfo { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Back command, used after a failure or a cancellation. It only closes this screen.
        /// </summary>
        private void BackButton_Click()
        {
            this.NavigationService.Close(this);
        }

        /// <summary>
        /// Begin command, set as the main button's action in Prepare.
        /// </summary>
        private void BeginSetupButton_Click()
        {
            // Check if setup is in progress to avoid possibly kicking off multiple setup sessions
            if (this.IsSetupInProgress)
            {
                return;
            }

            this.RunOnboarding();
        }

        /// <summary>
        /// Cancel command. It is offered only while ConnectToWifiAsync waits for the user to join a
        /// network. Confirming it clears the waiting flag, which ends the polling loop.
        /// ConnectToWifiAsync then returns false, the running step throws, and RunOnboarding sees
        /// _hasBeenCancelled and leaves this cancelled messaging on screen.
        /// </summary>
        private void CancelButton_Click()
        {
            // Show prompt to the user asking if they want to stop the setup process
            AlertConfig alertConfig = new AlertConfig
            {
                Title = Resources.TitleConfirmCancelSetup,
                Message = Resources.MessageConfirmCancelSetup,
                OkButtonText = Resources.ActionCancel,
                CancelButtonText = Resources.ActionGoBack,
                OkButtonClickAction = () =>
                {
                    // Both flags must be set here. The first tells RunOnboarding's catch block to
                    // keep this messaging; the second breaks the wait loop in ConnectToWifiAsync.
                    this._hasBeenCancelled = true;
                    this._isWaitingForWifiConnection = false;

                    this.MainButtonText = Resources.ActionBack;
                    this.MainButtonClickCommand = this._backButtonClickCommand;

                    this.OnboardingTitle = Resources.TitleSetupCancelled;
                    this.OnboardingSubtitle = Resources.MessageSetupCancelled;

                    this.ShowMainButton = true;
                    this.ShowProgress = false;
                },
            };

            this.MessagingService.Alert(alertConfig);
        }

        /// <summary>
        /// Finish command, set only after every step has completed. The screen is closed first. The
        /// device view opens only if GetNewDeviceAsync managed to fetch a record.
        /// </summary>
        private void FinishButton_Click()
        {
            this.NavigationService.Close(this);

            if (this._device != null)
            {
                this.NavigationService.Navigate<ViewDeviceViewModel, ViewToggleableViewModel<DeviceEntity>.NavigationParams>(
                    new ViewToggleableViewModel<DeviceEntity>.NavigationParams { Entity = this._device });
            }
        }

        /// <summary>
        /// Builds the ordered step list from the device network's SSID. It returns null if either
        /// Wi-Fi item is missing. A Glass SSID gives eight steps: setup checks, connect, Glass
        /// cloud update, configure, reconnect, search, generic onboard and fetch. A compatible SSID
        /// gives seven: no Glass step, and Phoenix onboarding in place of generic onboarding. Any
        /// other SSID gives six, with no search step.
        /// </summary>
        public ICollection<Func<Task>> ConstructOnboardingTasks()
        {
            // Verify we have setup data before proceeding
            if (this.DeviceWifiInfo == null || this.UserWifiInfo == null)
            {
                return null;
            }

            // The steps required to onboard a device are defined in this list, the first task is always the setup check
            List<Func<Task>> tasks = new List<Func<Task>>
            {
                this.RunSetupChecksAsync,
                this.ConnectToDeviceAsync,
            };

            // Check which device we are trying to onboard as there are some small differences in the process for each
            bool isCompatible = OnboardingUtil.HomeSSID.Match(this.DeviceWifiInfo.SSID).Success
                || OnboardingUtil.LaundryLifeSSID.Match(this.DeviceWifiInfo.SSID).Success
                || OnboardingUtil.DORRAVELPoCSSID.Match(this.DeviceWifiInfo.SSID).Success;

            // A Glass match adds the cloud-host step. If an SSID matched both a compatible pattern
            // and the Glass pattern, both the Glass step and Phoenix onboarding would be added.
            bool isGlass = OnboardingUtil.GlassSSID.Match(this.DeviceWifiInfo.SSID).Success;

            // Different devices have different processes required for configuring their Cloud hosts
            if (isGlass)
            {
                tasks.Add(this.UpdateGlassCloudDataAsync);
            }

            // Check if this is a compatible device or not and add the correct task(s) to the task list
            tasks.Add(this.ConfigureDeviceAsync);
            // ConfigureDeviceAsync must come before these steps, because it fills the scanned
            // device that searching and onboarding read.
            tasks.Add(this.ReconnectToWifiAsync);

            // Only compatible and Glass devices are searched for on the user's network. Other
            // devices are registered using the scanned device kept from ConfigureDeviceAsync.
            if (isCompatible || isGlass)
            {
                tasks.Add(this.SearchForDeviceAsync);

                if (isCompatible)
                {
                    tasks.Add(this.OnboardPhoenixDeviceAsync);
                }
                else
                {
                    tasks.Add(this.OnboardDeviceAsync);
                }
            }
            else
            {
                tasks.Add(this.OnboardDeviceAsync);
            }

            // Always the last step. It needs the UUID that either onboarding step stores.
            tasks.Add(this.GetNewDeviceAsync);

            return tasks;
        }

        /// <summary>
        /// Runs the steps one after another, awaiting each one, with a two-second pause after each.
        /// The first exception stops the run. An OnboardingException shows its own message, and any
        /// other exception shows a generic error. Because it is async void, callers cannot await
        /// it; all outcomes reach the user only through the bound properties.
        /// </summary>
        public async void RunOnboarding()
        {
            // Check if setup is in progress to avoid possibly kicking off multiple setup sessions
            if (this.IsSetupInProgress)
            {
                return;
            }

            // Set before any await, so a second call made while this run is active returns at the
            // guard above.
            this.IsSetupInProgress = true;

            // Clear any state that can be built up over subsequent calls, each call should be fresh
            this._hasBeenCancelled = false;
            // Clears results from an earlier run, so that a retry cannot reuse an old device, UUID
            // or scan.
            this._device = null;
            this._deviceUuid = null;
            this._isWaitingForWifiConnection = false;
            this._scannedDevice = null;

            this.OnboardingTitle = Resources.TitleAddingDevice;

            var messageBuilder = new List<string>
            {
                Resources.MessagingAddingDevice,
            };

            // Joined with newlines so that more lines could be added to the list. With its single
            // entry, the subtitle is just that one message.
            this.OnboardingSubtitle = string.Join("\n", messageBuilder);

            this.ShowMainButton = false;
            this.ShowProgress = true;

            // ConstructOnboardingTasks returns null when Wi-Fi data is missing; the setup check
            // alone then runs, so its error is shown and the run can be started again.
            ICollection<Func<Task>> tasks = this.ConstructOnboardingTasks() ?? new List<Func<Task>> { this.RunSetupChecksAsync };

            // Steps share results only through fields. Each one relies on the earlier ones having
            // completed in list order.
            foreach (Func<Task> task in tasks)
            {
                try
                {
                    await (task?.Invoke());

                    await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Cleared before the cancellation check, so that both the cancelled path and
                    // the error path leave the guard open.
                    this.IsSetupInProgress = false;

                    // Check if the task has been cancelled by the user before we continue to process this failed attempt
                    if (this._hasBeenCancelled)
                    {
                        // Returning here keeps the cancelled title and subtitle that the cancel
                        // confirmation already set.
                        return;
                    }

                    this.MainButtonText = Resources.ActionBack;
                    this.MainButtonClickCommand = this._backButtonClickCommand;

                    this.OnboardingTitle = Resources.TitleCouldNotAddDevice;

                    // Only OnboardingException messages come from the app's resource strings.
                    // Other exception messages are hidden behind the generic error.
                    if (ex is OnboardingException onboardingException)
                    {
                        this.OnboardingSubtitle = onboardingException.Message;
                    }
                    else
                    {
                        this.OnboardingSubtitle = Resources.ErrorUnknown;
                    }

                    this.ShowMainButton = true;
                    this.ShowProgress = false;

                    return;
                }
            }

            // Reached only when every step returned without throwing.
            this.Icon = Icon.CheckCircleOutline;

            this.IsSetupInProgress = false;

            this.MainButtonText = Resources.ActionFinish;
            this.MainButtonClickCommand = this._finishButtonClickCommand;

            this.OnboardingTitle = Resources.TitleDeviceAdded;

            this.ShowMainButton = true;
            this.ShowProgress = false;

            // A null device means no UUID was stored, or every fetch attempt in GetNewDeviceAsync
            // failed. The screen then still shows the added title, with an error subtitle.
            if (this._device == null)
            {
                this.OnboardingSubtitle = Resources.ErrorGettingDevice;

                return;
            }

            // The device's online flag picks the message, and the device name fills its
            // placeholder.
            this.OnboardingSubtitle = string.Format(
                 this._device.IsOnline ? Resources.MessageDeviceAdded : Resources.MessageDeviceAddedOffline,
                 this._device.Name);

            // Logged only when a device record was fetched, with its type and UUID as event
            // values.
            this.AnalyticsService.LogEvent(
                "added_toggleable",
                new KeyValuePair<string, string>("type", this._device.Type),
                new KeyValuePair<string, string>("uuid", this._device.UUID.ToString()));
        }

        /// <summary>
        /// Creates the four button commands and starts with the begin command, so the user has to
        /// press it unless StartImmediately is set. The network service's device-found notification
        /// flag is switched off here.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            this.NetworkService.NotifyUserForDeviceFound = false;

            this._backButtonClickCommand = new MvxCommand(this.BackButton_Click);
            this._beginSetupButtonClickCommand = new MvxCommand(this.BeginSetupButton_Click);
            this._cancelButtonClickCommand = new MvxCommand(this.CancelButton_Click);
            this._finishButtonClickCommand = new MvxCommand(this.FinishButton_Click);

            this.MainButtonClickCommand = this._beginSetupButtonClickCommand;

            this.Title = Resources.TitleAddingDevice;
        }

        /// <summary>
        /// Copies the navigation input. DeviceWifiInfo and UserWifiInfo have no other setter, so
        /// any run before this call fails its setup check.
        /// </summary>
        public override void Prepare(NavigationParams parameter)
        {
            base.Prepare(parameter);

            this._startImmediately = parameter.StartImmediately;

            this.DeviceWifiInfo = parameter.DeviceWifi;
            this.UserWifiInfo = parameter.UserWifi;
        }

        /// <summary>
        /// Called each time the view appears. The flag is cleared before the run, so that appearing
        /// again does not start a second session.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Check if the setup should start immediately, true is passed from another screen when the user is already looking at the specific device network
            if (this._startImmediately)
            {
                this._startImmediately = false;
                this.RunOnboarding();
            }
        }

        /// <summary>
        /// Asks the onboarding service to join the network first. If that fails, it switches the
        /// screen to ask the user to join it by hand. It then polls CurrentSSID every RetryDelay,
        /// with no limit on attempts, until the SSID matches or the cancel confirmation clears the
        /// flag. It returns false only on cancellation. On success it restores the saved button and
        /// messages.
        /// </summary>
        public async Task<bool> ConnectToWifiAsync(WifiItem wifiItem)
        {
            bool connected = await this.OnboardingService.ConnectToWifiAsync(wifiItem).ConfigureAwait(false);

            if (connected)
            {
                return true;
            }

            // Store previous button and status messaging variables so they can be recovered if the wifi connection succeeds
            var previousMainButtonText = this.MainButtonText;
            var previousMainButtonClickCommand = this.MainButtonClickCommand;
            var previousOnboardingTitle = this.OnboardingTitle;
            var previousOnboardingSubtitle = this.OnboardingSubtitle;

            // Update the main button text and status messages to let the user know we need the wifi to proceed
            this.MainButtonText = Resources.ActionCancel;
            // The main button becomes cancel here. That is the only way for the user to leave the
            // wait loop below.
            this.MainButtonClickCommand = this._cancelButtonClickCommand;

            this.OnboardingTitle = string.Format(Resources.TitleConnectToWifi, wifiItem.SSID);
            this.OnboardingSubtitle = string.Format(Resources.MessageConnectToWifi, wifiItem.SSID);

            this.ShowMainButton = true;
            this.ShowProgress = true;

            this._isWaitingForWifiConnection = true;

            // The loop ends either on an SSID match or when CancelButton_Click sets the flag to
            // false.
            while (this._isWaitingForWifiConnection)
            {
                if (this.OnboardingService.CurrentSSID.Equals(wifiItem.SSID))
                {
                    connected = true;
                    this._isWaitingForWifiConnection = false;

                    break;
                }

                await Task.Delay(this.RetryDelay).ConfigureAwait(false);
            }

            if (!connected)
            {
                return false;
            }

            // Recover any progress messaging variables
            this.MainButtonText = previousMainButtonText;
            this.MainButtonClickCommand = previousMainButtonClickCommand;

            this.OnboardingTitle = previousOnboardingTitle;
            this.OnboardingSubtitle = previousOnboardingSubtitle;

            // Restored with the button hidden and progress shown, as the flow is still running.
            this.ShowMainButton = false;
            this.ShowProgress = true;

            return true;
        }

        /// <summary>
        /// First step. It checks the setup data in order: both Wi-Fi items are present, then the
        /// user SSID, then the password, then the device SSID. It throws an OnboardingException
        /// with a matching message for the first check that fails. It then makes sure the phone is
        /// on the user's network.
        /// </summary>
        public async Task RunSetupChecksAsync()
        {
            this.Icon = Icon.Sync;

            if (this.DeviceWifiInfo == null || this.UserWifiInfo == null)
            {
                throw new OnboardingException(Resources.ErrorInvalidSetupData);
            }

            if (string.IsNullOrWhiteSpace(this.UserWifiInfo.SSID))
            {
                throw new OnboardingException(Resources.ErrorEmptySSID);
            }

            // The password must be at least 8 characters and not all whitespace. For example, a
            // 7-character password is rejected with the empty-password message.
            if (string.IsNullOrWhiteSpace(this.UserWifiInfo.Password) || this.UserWifiInfo.Password.Length < 8)
            {
                throw new OnboardingException(Resources.ErrorEmptyPassword);
            }

            if (string.IsNullOrWhiteSpace(this.DeviceWifiInfo.SSID))
            {
                throw new OnboardingException(Resources.ErrorEmptyDevice);
            }

            // Check if we're already connected to the user's wifi before going any further and try to connect if not
            if (this.OnboardingService.CurrentSSID.Equals(this.UserWifiInfo.SSID))
            {
                // Already on the user's network, so no connection attempt is needed.
                return;
            }

            bool userWifiConnected = await this.ConnectToWifiAsync(this.UserWifiInfo).ConfigureAwait(false);

            if (!userWifiConnected)
            {
                throw new OnboardingException(Resources.ErrorNotConnectedToWifi);
            }
        }

        /// <summary>
        /// Moves the phone onto the device's own network. If the phone is already on it, the step
        /// returns without the verification call. Otherwise it joins the network and then calls
        /// VerifyConnectionAsync(true); ReconnectToWifiAsync calls the same method with false.
        /// </summary>
        public async Task ConnectToDeviceAsync()
        {
            this.Icon = Icon.Wifi;

            // Check if we're already connected to the device wifi before going any further and try to connect if not
            if (this.OnboardingService.CurrentSSID.Equals(this.DeviceWifiInfo.SSID))
            {
                return;
            }

            bool deviceWifiConnected = await this.ConnectToWifiAsync(this.DeviceWifiInfo).ConfigureAwait(false);

            if (!deviceWifiConnected)
            {
                throw new OnboardingException(Resources.ErrorNotConnectedToDevice);
            }

            bool verifiedDeviceConnection = await this.OnboardingService.VerifyConnectionAsync(true).ConfigureAwait(false);

            if (!verifiedDeviceConnection)
            {
                throw new OnboardingException(Resources.ErrorNotConnectedToDevice);
            }
        }

        /// <summary>
        /// Glass-only step in two phases. It first scans the device at a fixed address and checks
        /// whether its server address and port match the Glass cloud values. Only when they differ
        /// does it write those values, wait, rejoin the device network and rescan to confirm. It
        /// throws if the scan fails, if the device network cannot be rejoined, or if no attempt
        /// confirms the new values.
        /// </summary>
        public async Task UpdateGlassCloudDataAsync()
        {
            this.Icon = Icon.Configuring;

            var scannerConfiguration = new ScannerConfiguration
            {
                Addresses = new[]
                {
                    OnboardingUtil.IP_192_168_1_1,
                },
                Scanners = new IDeviceScanner[]
                {
                    new GlassScanner(),
                },
            };

            var scanner = new Scanner(scannerConfiguration);

            bool doesNeedConfiguring = false;
            string error = null;
            ScannedGlassDevice scannedGlassDevice = null;

            // Scan phase. Success breaks out before the delay, so error is null after a successful
            // attempt.
            for (int i = 0; i < this.RetryCount; i++)
            {
                // Reset on each pass, so only the last attempt's failure decides the outcome.
                error = null;

                try
                {
                    var device = await scanner.ScanSingleAsync(TimeSpan.FromSeconds(20)).ConfigureAwait(false);

                    scannedGlassDevice = device as ScannedGlassDevice;

                    // A result of the wrong device type is thrown so the general handler records
                    // it as an unknown error, and the scan is retried.
                    if (scannedGlassDevice == null)
                    {
                        throw new ArgumentNullException(nameof(scannedGlassDevice));
                    }

                    // If the device doesn't have the correct cloud configuration set we will need to configure it
                    if (string.IsNullOrWhiteSpace(scannedGlassDevice.ServerAddress)
                        || !scannedGlassDevice.ServerAddress.Equals(OnboardingUtil.GlassCloudIP)
                        || scannedGlassDevice.ServerPort != OnboardingUtil.GlassCloudPort)
                    {
                        // Any one of an empty address, a different address or a different port is
                        // enough to need configuring.
                        doesNeedConfiguring = true;
                    }

                    // Scan was successful so break out of the loop
                    break;
                }
                catch (NotSupportedException)
                {
                    // Legacy device, doesn't support Wifi configuration
                    error = Resources.ErrorDeviceNotCompatible;
                }
                catch (Exception ex) when (!string.IsNullOrWhiteSpace(ex.Message) && ex.Message.StartsWith("no device could be found", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Scanner couldn't find the device, likely due to connectivity weirdness
                    error = Resources.ErrorNoDeviceFound;
                }
                catch (Exception)
                {
                    // Failures the handlers above do not recognise fall back to the generic
                    // message. Later attempts can still succeed and clear it.
                    error = Resources.ErrorUnknown;
                }

                // Reached only after a failed attempt.
                await Task.Delay(this.RetryDelay).ConfigureAwait(false);
            }

            // Non-empty only when every scan attempt failed, and then it holds the last attempt's
            // reason.
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new OnboardingException(error);
            }

            // If we don't need to reconfigure the device just return
            if (!doesNeedConfiguring)
            {
                return;
            }

            // Filtered to the scanned device's MAC, so the confirming rescan reads the same device
            // that was configured.
            scannerConfiguration = new ScannerConfiguration
            {
                Addresses = new[]
                {
                    OnboardingUtil.IP_192_168_1_1,
                },
                FilterMacAddress = scannedGlassDevice.MacAddress,
                Scanners = new IDeviceScanner[]
                {
                    new GlassScanner(),
                },
            };

            scanner = new Scanner(scannerConfiguration);

            var configuratorConfiguration = new ConfiguratorConfiguration
            {
                CloudHost = OnboardingUtil.GlassCloudIP,
                CloudPort = OnboardingUtil.GlassCloudPort,
            };

            var configurator = new Configurator(configuratorConfiguration);

            for (int i = 0; i < this.RetryCount; i++)
            {
                try
                {
                    // Writes only the cloud host and port from the configuration above.
                    await configurator.ConfigureAsync(scannedGlassDevice).ConfigureAwait(false);

                    // Devices don't restart the network interfaces straight away in some cases so we add a delay before attempting to reconnect
                    await Task.Delay(TimeSpan.FromSeconds(8)).ConfigureAwait(false);

                    // Connect to device wifi network to confirm we are still connected to the device
                    bool deviceWifiConnected = await this.ConnectToWifiAsync(this.DeviceWifiInfo).ConfigureAwait(false);

                    // Thrown as an OnboardingException so the handler below rethrows it and ends
                    // the step at once, instead of retrying.
                    if (!deviceWifiConnected)
                    {
                        throw new OnboardingException(Resources.ErrorNotConnectedToDevice);
                    }

                    // Verify the device settings are correctly configured after the writing process
                    IScannedDevice rescannedDevice = await scanner.ScanSingleAsync(TimeSpan.FromSeconds(20)).ConfigureAwait(false);

                    ScannedGlassDevice rescannedGlassDevice = rescannedDevice as ScannedGlassDevice;

                    if (rescannedGlassDevice == null)
                    {
                        throw new ArgumentException("Invalid scanned device.");
                    }

                    // The rescanned copy replaces the earlier one, so a further attempt configures
                    // the device's latest state.
                    scannedGlassDevice = rescannedGlassDevice;

                    // Values match, so the write is confirmed. Any mismatch falls through to
                    // another attempt.
                    if (!string.IsNullOrWhiteSpace(scannedGlassDevice.ServerAddress)
                        && scannedGlassDevice.ServerAddress.Equals(OnboardingUtil.GlassCloudIP)
                        && scannedGlassDevice.ServerPort == OnboardingUtil.GlassCloudPort)
                    {
                        // Device was correctly set
                        return;
                    }
                }
                catch (OnboardingException)
                {
                    // Wi-Fi failures end the step at once. All other exceptions lead to a retry.
                    throw;
                }
                catch (Exception)
                {
                    // Do nothing
                }

                await Task.Delay(this.RetryDelay).ConfigureAwait(false);
            }

            // Reached when no attempt confirmed the cloud values.
            throw new OnboardingException(Resources.ErrorGlassCloudInfo);
        }

        /// <summary>
        /// Writes the user's Wi-Fi credentials to the device while the phone is on the device's
        /// network. It scans three fixed addresses with three scanner kinds. The result is kept in
        /// _scannedDevice, whose MAC address, type and other details the later search and
        /// onboarding steps read. The encryption mode is Open only for an empty password. Because
        /// RunSetupChecksAsync rejects short passwords, the normal flow always uses WPA.
        /// </summary>
        public async Task ConfigureDeviceAsync()
        {
            this.Icon = Icon.Configuring;

            ScannerConfiguration scannerConfiguration = new ScannerConfiguration
            {
                Addresses = new[]
                {
                    OnboardingUtil.IP_192_168_1_1,
                    OnboardingUtil.IP_192_168_1_100,
                    OnboardingUtil.IP_192_168_4_1,
                },
                Scanners = new IDeviceScanner[]
                {
                    new PhoenixScanner(),
                    new GlassScanner(),
                    new LegacyScanner(),
                },
            };

            var scanner = new Scanner(scannerConfiguration);

            ConfiguratorConfiguration configuratorConfiguration = new ConfiguratorConfiguration
            {
                WiFi = new WiFiConfiguration
                {
                    SSID = this.UserWifiInfo.SSID,
                    Password = this.UserWifiInfo.Password,
                    EncryptionMode = string.IsNullOrWhiteSpace(this.UserWifiInfo.Password) ? WifiEncryptionMode.Open : WifiEncryptionMode.WPA,
                },
            };

            var configurator = new Configurator(configuratorConfiguration);

            string error = null;

            // Format the device MAC address to be without colons, we'll need this to look for local wifi based devices
            string formattedMacAddress = this.DeviceWifiInfo.BSSID.Replace(":", string.Empty).ToUpper();

            // Same retry pattern as the Glass scan. Success returns at once, and each failure
            // records a reason and waits RetryDelay.
            for (int i = 0; i < this.RetryCount; i++)
            {
                try
                {
                    // The BSSID has its colons removed and is uppercased before this check. For
                    // example, "00:25:ab:cd:ef:01" becomes "0025ABCDEF01" and takes the
                    // virtual-device branch. That branch builds a Legacy1 device at a fixed
                    // endpoint instead of scanning for it.
                    if (formattedMacAddress.StartsWith("0025")
                        || formattedMacAddress.StartsWith("54E4"))
                    {
                        // Some devices do not work well with the scanner, we can create a virtual device which the configurator can use
                        this._scannedDevice = ScannedLegacyDevice.CreateVirtualDevice(DeviceType.Legacy1, PhysicalAddress.Parse(formattedMacAddress), new IPEndPoint(OnboardingUtil.IP_192_168_1_100, 50000));
                    }
                    else
                    {
                        // Locate physical, connected device
                        this._scannedDevice = await scanner.ScanSingleAsync(TimeSpan.FromSeconds(20)).ConfigureAwait(false);
                    }

                    // Write the required configuration details to the device
                    await configurator.ConfigureAsync(this._scannedDevice).ConfigureAwait(false);

                    // Writing was successful
                    return;
                }
                catch (NotSupportedException)
                {
                    // Legacy device, doesn't support Wifi configuration
                    error = Resources.ErrorDeviceNotCompatible;
                }
                catch (Exception ex) when (!string.IsNullOrWhiteSpace(ex.Message) && ex.Message.StartsWith("no device could be found", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Scanner couldn't find the device, likely due to connectivity weirdness
                    error = Resources.ErrorNoDeviceFound;
                }
                catch (Exception)
                {
                    // Any other failure is retried. Only the error from the final attempt reaches
                    // the check after the loop.
                    error = Resources.ErrorUnknown;
                }

                await Task.Delay(this.RetryDelay).ConfigureAwait(false);
            }

            // Success returns from inside the loop, so this is reached only after the attempts ran
            // out.
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new OnboardingException(error);
            }
        }

        /// <summary>
        /// Moves the phone back to the user's network after the device has its credentials. If the
        /// phone is already on it, the step returns without the verification call. Otherwise it
        /// joins the network and checks it with VerifyConnectionAsync(false).
        /// </summary>
        public async Task ReconnectToWifiAsync()
        {
            this.Icon = Icon.Wifi;

            // Check if we're already connected to the user's wifi before going any further and try to connect if not
            if (this.OnboardingService.CurrentSSID.Equals(this.UserWifiInfo.SSID))
            {
                return;
            }

            // Connect back to the user's chosen wifi so we can scan and check with the cloud
            bool userWifiConnected = await this.ConnectToWifiAsync(this.UserWifiInfo).ConfigureAwait(false);

            if (!userWifiConnected)
            {
                throw new OnboardingException(Resources.ErrorCouldNotReconnectToWifi);
            }

            // Confirm local network setup, we need to be able to route messages between LAN and the internet before we can onboard the device
            bool verifiedCloudNetwork = await this.OnboardingService.VerifyConnectionAsync(false).ConfigureAwait(false);

            if (!verifiedCloudNetwork)
            {
                throw new OnboardingException(Resources.ErrorCouldNotReconnectToWifi);
            }
        }

        /// <summary>
        /// Finds the configured device on the user's network with a broadcast scan. The scan is
        /// filtered to the MAC address of the device found in ConfigureDeviceAsync and uses only
        /// the Phoenix and Glass scanners. The device found here replaces _scannedDevice, so
        /// onboarding uses the device's address on the user's network.
        /// </summary>
        public async Task SearchForDeviceAsync()
        {
            this.Icon = Icon.SearchForDevice;

            ScannerConfiguration scannerConfiguration = new ScannerConfiguration
            {
                Addresses = new[]
                {
                    OnboardingUtil.Broadcast,
                },
                FilterMacAddress = this._scannedDevice.MacAddress,
                Scanners = new IDeviceScanner[]
                {
                    new PhoenixScanner(),
                    new GlassScanner(),
                },
            };

            var scanner = new Scanner(scannerConfiguration);

            // Every failure is swallowed and retried. Only running out of attempts produces the
            // not-found error.
            for (int i = 0; i < this.RetryCount; i++)
            {
                try
                {
                    this._scannedDevice = await scanner.ScanSingleAsync(TimeSpan.FromSeconds(20)).ConfigureAwait(false);

                    // Scanner was successful
                    return;
                }
                catch (Exception)
                {
                    // Do nothing
                }

                await Task.Delay(this.RetryDelay).ConfigureAwait(false);
            }

            throw new OnboardingException(Resources.ErrorDeviceNotFoundLocal);
        }

        /// <summary>
        /// Onboards through a setup token in two retry phases. First it asks the API for a token;
        /// the response also supplies the device UUID that GetNewDeviceAsync will use. Then it
        /// hands the token to the scanned device through the Onboarder. It throws if no token is
        /// obtained or if no onboarding attempt succeeds.
        /// </summary>
        public async Task OnboardPhoenixDeviceAsync()
        {
            this.Icon = Icon.CloudUpload;

            // Check we have found the device the app is looking for first
            if (this._scannedDevice == null)
            {
                throw new OnboardingException(Resources.ErrorDeviceNotFound);
            }

            string token = null;

            // Create a temporary token for onboarding the device to use
            for (int i = 0; i < this.RetryCount; i++)
            {
                // Reset each attempt, so that a null response leaves the token empty and the check
                // after the loop fails.
                token = null;

                try
                {
                    DeviceSetupTokenEntity deviceSetupTokenEntity = await this.ApiClient.Devices.AddDeviceSetupTokenAsync().ConfigureAwait(false);

                    // Update our setup token with the one from the server and break out of this retry attempt loop
                    if (deviceSetupTokenEntity != null)
                    {
                        token = deviceSetupTokenEntity.Token;

                        this._deviceUuid = deviceSetupTokenEntity.UUID;

                        break;
                    }
                }
                catch (Exception)
                {
                    // Do nothing
                }

                await Task.Delay(this.RetryDelay).ConfigureAwait(false);
            }

            // A token that is missing, empty or all whitespace after every attempt ends the step.
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new OnboardingException(Resources.ErrorOnboardingTokenFailed);
            }

            OnboarderConfiguration onboarderConfiguration = new OnboarderConfiguration
            {
                Token = token,
            };

            var onboarder = new Onboarder(onboarderConfiguration);

            // Success is signalled only by OnboardAsync returning without an exception.
            for (int i = 0; i < this.RetryCount; i++)
            {
                try
                {
                    await onboarder.OnboardAsync(this._scannedDevice).ConfigureAwait(false);

                    // Onboarding succeeded if no exception was raised
                    return;
                }
                catch (Exception)
                {
                    // Do nothing
                }

                await Task.Delay(this.RetryDelay).ConfigureAwait(false);
            }

            throw new OnboardingException(Resources.ErrorOnboardingDeviceFailed);
        }

        /// <summary>
        /// Registers the scanned device directly through the API with a generated default name. For
        /// example, a Mini whose address string is AABBCCDDEEFF gets the suffix AABBCCDDEEFF with
        /// its first 12 - 4 = 8 characters removed. That leaves EEFF, giving the name
        /// LORROTRO-MINI-EEFF. The UUID from the response is stored for GetNewDeviceAsync.
        /// </summary>
        public async Task OnboardDeviceAsync()
        {
            this.Icon = Icon.CloudUpload;

            string labelType;

            // Any device type other than Mini, Power or Glass is labelled LEGACY.
            switch (this._scannedDevice.Type)
            {
                case DeviceType.Mini:
                    labelType = "MINI";
                    break;
                case DeviceType.Power:
                    labelType = "POWER";
                    break;
                case DeviceType.Glass:
                    labelType = "GLASS";
                    break;
                default:
                    labelType = "LEGACY";
                    break;
            }

            string labelMacAddressSuffix = this._scannedDevice.MacAddress.ToString().Replace(":", string.Empty).ToUpper();

            // Provide defaults for all required onboarding fields
            DeviceAddEntity deviceAddEntity = new DeviceAddEntity
            {
                Name = $"LORROTRO-{labelType}-{labelMacAddressSuffix.Remove(0, labelMacAddressSuffix.Length - 4)}",
                MacAddress = this._scannedDevice.MacAddress.ToString(),
                FirmwareVersion = this._scannedDevice.FirmwareVersion,
                TypeCode = (int)this._scannedDevice.Type,
                Variant = this._scannedDevice.Variant.ToString(),
            };

            // Declared with the full API namespace because the alias at the top of the file maps
            // DeviceEntity to the app's data entity.
            LorroTro.Api.Entities.DeviceEntity deviceEntity = null;

            for (int i = 0; i < this.RetryCount; i++)
            {
                // Cleared each attempt, so only a non-null response from the current attempt ends
                // the loop.
                deviceEntity = null;

                try
                {
                    deviceEntity = await this.ApiClient.Devices.AddDeviceAsync(deviceAddEntity).ConfigureAwait(false);

                    // Break out of loop if the onboarding task was successful
                    if (deviceEntity != null)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    // Do nothing
                }

                await Task.Delay(this.RetryDelay).ConfigureAwait(false);
            }

            // Report onboarding error if we don't have a valid response from the API after retrying
            if (deviceEntity == null)
            {
                // Either every call threw, or every call returned null.
                throw new OnboardingException(Resources.ErrorOnboardingDeviceFailed);
            }

            this._deviceUuid = deviceEntity.UUID;
        }

        /// <summary>
        /// Final step. Without a UUID it returns and leaves _device null, which RunOnboarding
        /// reports as an error getting the device. Otherwise it first polls the API, up to
        /// RetryCount times, until the device reports online; running out of attempts does not stop
        /// the step. It then fetches the app-side device record in a second retry loop.
        /// </summary>
        public async Task GetNewDeviceAsync()
        {
            this.Icon = Icon.CloudDownload;

            // Check if we have a UUID before proceeding
            if (this._deviceUuid == null)
            {
                return;
            }

            for (int i = 0; i < this.RetryCount; i++)
            {
                try
                {
                    LorroTro.Api.Entities.DeviceEntity deviceEntity = await this.ApiClient.Devices.GetDeviceAsync(this._deviceUuid.Value).ConfigureAwait(false);

                    // A null response would throw here. The handler treats that like any other
                    // failure and retries.
                    if (deviceEntity.IsOnline)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    // Do nothing
                }

                await Task.Delay(this.RetryDelay).ConfigureAwait(false);
            }

            // App-side entity, through the DeviceEntity alias, as opposed to the API entity polled
            // above.
            DeviceEntity device = null;

            for (int i = 0; i < this.RetryCount; i++)
            {
                device = null;

                try
                {
                    device = await this.AppClient.Devices.GetDeviceAsync(this._deviceUuid.Value).ConfigureAwait(false);

                    if (device != null)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    // Do nothing
                }

                await Task.Delay(this.RetryDelay).ConfigureAwait(false);
            }

            // Left null if every attempt failed. RunOnboarding and FinishButton_Click both check
            // for that.
            this._device = device;
        }

        #endregion

        #region Fields

        /// <summary>
        /// The four commands below are created in Prepare. The main button swaps between them.
        /// </summary>
        private IMvxCommand _backButtonClickCommand;

        private IMvxCommand _beginSetupButtonClickCommand;

        private IMvxCommand _cancelButtonClickCommand;

        private IMvxCommand _finishButtonClickCommand;

        /// <summary>
        /// Null until Prepare sets it to the begin command.
        /// </summary>
        private IMvxCommand _mainButtonClickCommand;

        /// <summary>
        /// Set only by GetNewDeviceAsync. Read by RunOnboarding for the success message and by
        /// FinishButton_Click for navigation.
        /// </summary>
        private DeviceEntity _device;

        /// <summary>
        /// Set by OnboardPhoenixDeviceAsync from the setup token response, or by OnboardDeviceAsync
        /// from the registration response. It stays null if neither step ran to that point.
        /// </summary>
        private Guid? _deviceUuid;

        /// <summary>
        /// Set by the cancel confirmation and reset at the start of each run. RunOnboarding checks
        /// it before showing an error.
        /// </summary>
        private bool _hasBeenCancelled;

        /// <summary>
        /// True only while ConnectToWifiAsync is polling for a manual network join. The cancel
        /// confirmation clears it to end that loop.
        /// </summary>
        private bool _isWaitingForWifiConnection;

        private bool _showMainButton;

        private bool _showProgress;

        /// <summary>
        /// Copied from the navigation input and cleared on first use in ViewAppearing.
        /// </summary>
        private bool _startImmediately;

        /// <summary>
        /// Filled by ConfigureDeviceAsync, then replaced by SearchForDeviceAsync when that step
        /// runs. The onboarding steps read it.
        /// </summary>
        private IScannedDevice _scannedDevice;

        /// <summary>
        /// Starts as the sync icon, which is also the icon RunSetupChecksAsync sets first.
        /// </summary>
        private Schema.Icon _icon = Schema.Icon.Sync;

        // available state properties
        private string _mainButtonText = string.Empty;

        /// <summary>
        /// Starts empty to match the setters' rule that these text fields are never null.
        /// </summary>
        private string _subtitle = string.Empty;

        private string _onboardingTitle = string.Empty;
        #endregion
    }
}

#pragma warning restore RCS1090
