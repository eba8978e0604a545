/*
 * Drives whole onboarding jobs through an `AppFixture` that simulates a phone, the app and a world
 * of plugs, then checks the screens and the plug's final state. A test starts from `HomeAsync`,
 * which gives a signed-up user on the home screen. It then answers the nearby-device prompt with
 * `Prompted` or taps the add button. It gives the home password with `Configure`, waits for the
 * setup to end with `Finish`, and checks success with `Added`. All waiting is polling: `Until`
 * retries a condition, and `Top` waits until the phone's top view model has the wanted type.
 * Static app state such as `AppCore.ActiveUser`, `AppCore.NetworkService`, `Phone.IsAsking` and
 * `DataCore.RuntimePlatform` is read and set directly, so each test relies on its own fresh
 * fixture.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.App.Core;
using LorroTro.App.Core.Onboarding;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Core.ViewModels.AndroidOnboarding;
using LorroTro.App.Core.ViewModels.iOSOnboarding;
using LorroTro.App.Data;
using LorroTro.App.Data.Schema;
using LorroTro.ConsoleHost;
using LorroTro.DeviceSdk;
using PlugSimulator;
using Xunit;
using NewDeviceViewModel = LorroTro.App.Core.ViewModels.AndroidOnboarding.NewDeviceViewModel;
using Resources = LorroTro.App.Core.Properties.Resources;

namespace LorroTro.Tests
{
    /// <summary>
    /// A new plug of each generation joins the account: the nearby-device prompt, Android
    /// onboarding from the prompt and the add button, and iOS onboarding without HomeKit.
    /// iOS HomeKit (ChooseHomeViewModel) is left alone: nothing in the code starts it, the iOS head is absent.
    /// </summary>
    public class OnboardingJobTests
    {
        /// <summary>
        /// The password entered at the Wi-Fi step; the add-button test also expects it back from
        /// the user's saved settings after a restart.
        /// </summary>
        private const string HomePassword = "home-pass-1";

        #region Jobs

        [Fact]
        public async Task NearbyPlugPromptNotYetHidesUntilRestartSetUpOnboards()
        {
            using var app = await HomeAsync();
            // The plug is added after sign-up and restart, so the prompt comes from a scan made on
            // the home screen.
            var plug = app.World.AddPlug("phoenix");
            var title = string.Format(Resources.TitleDeviceFoundName, World.AccessPoint(plug).SSID);

            // Answering "not yet" must hide the plug: a full scan then runs without the phone
            // asking again.
            Prompted(app, plug, "cancel");
            Assert.True(NextScan(), "no scan after not yet");
            Assert.False(Phone.IsAsking);

            // After a restart, the same plug is offered again.
            app.Restart();
            Prompted(app, plug, "ok");
            // Output keeps its text across the restart, so the title shows twice: once for the
            // prompt answered "not yet" and once for the one after the restart.
            Assert.Equal(2, Count(app.Output.ToString(), title));
            var wizard = Top<NewDeviceViewModel>(app);
            // Accepting the prompt skips the device choice: the wizard opens on the Wi-Fi step
            // with the phone's home network already filled in.
            Assert.Same(wizard.WifiInformationStep, wizard.CurrentStep);
            Assert.Equal(World.HomeSSID, wizard.WifiInformationStep.WifiSsid);

            Added(app, plug, Configure(app, HomePassword));
            Assert.Equal(DeviceState.Cloud, plug.State);
        }

        [Theory]
        [InlineData("legacy")]
        [InlineData("glass")]
        public async Task AddButtonOnboardsPlug(string generation)
        {
            using var app = await HomeAsync();
            Top<MainViewModel>(app).DevicesViewModel.AddDeviceButtonClickCommand.Execute(null);
            var wizard = Top<NewDeviceViewModel>(app);
            // The add button starts on the first step, and Next moves to the device list. The plug
            // is added only now, so a later scan must list it, which `Choose` waits for.
            wizard.NextButtonClickCommand.Execute(null);
            var plug = app.World.AddPlug(generation);

            Choose(app, wizard.ChooseDeviceStep.FieldClickCommand, World.AccessPoint(plug).SSID);
            wizard.NextButtonClickCommand.Execute(null);
            Choose(app, wizard.WifiInformationStep.WifiFieldClickCommand, World.HomeSSID);
            Added(app, plug, Configure(app, HomePassword));

            // The restart reloads the user, so both checks read what was stored and not what is in
            // memory: the password and exactly one device.
            app.Restart();
            Assert.Equal(HomePassword, AppCore.ActiveUser.Settings.WifiPassword);
            Assert.Single(AppCore.ActiveUser.Devices);
        }

        [Fact]
        public async Task EmptyHomePasswordEndsInItsErrorWithBack()
        {
            using var app = await HomeAsync();
            Prompted(app, app.World.AddPlug("legacy"), "ok");

            // An empty password still starts the configuring screen; `Finish` waits for it to end
            // in the error.
            var configuring = Configure(app, "");

            Assert.Equal(Resources.TitleCouldNotAddDevice, configuring.OnboardingTitle);
            Assert.Equal(Resources.ErrorEmptyPassword, configuring.OnboardingSubtitle);
            Assert.Equal(Resources.ActionBack, configuring.MainButtonText);
            // Back from the error returns to the main screen.
            configuring.MainButtonClickCommand.Execute(null);
            Assert.IsType<MainViewModel>(app.Phone.Top);
        }

        [Fact]
        public async Task IosOnboardingWithoutHomeKitAddsPlug()
        {
            using var app = await HomeAsync();
            // Set after `HomeAsync`, so only the add-button flow that follows takes the iOS
            // screens.
            DataCore.RuntimePlatform = RuntimePlatform.iOS;
            var plug = app.World.AddPlug("legacy");
            // The prompt still appears for the new plug and is answered "not yet", so the iOS
            // add-button path is the one followed.
            Prompted(app, plug, "cancel");

            Top<MainViewModel>(app).DevicesViewModel.AddDeviceButtonClickCommand.Execute(null);
            // Declines HomeKit, which leads to the list of non-HomeKit device kinds.
            Top<HomeKitConfirmationViewModel>(app).NotHomeKitButtonClickCommand.Execute(null);
            var choose = Top<ChooseDeviceViewModel>(app);
            choose.ItemClickCommand.Execute(choose.LorroTroOption);
            var wizard = Top<LorroTro.App.Core.ViewModels.iOSOnboarding.NewDeviceViewModel>(app);
            wizard.NextButtonClickCommand.Execute(null);
            wizard.NextButtonClickCommand.Execute(null);
            // The password is typed before the third Next, on the password step.
            wizard.WifiPasswordStep.WifiPassword = HomePassword;
            wizard.NextButtonClickCommand.Execute(null);
            // The user joins the plug's network in the iOS settings.
            app.World.Join(World.AccessPoint(plug).SSID);
            wizard.NextButtonClickCommand.Execute(null);
            wizard.NextButtonClickCommand.Execute(null);
            // Answers the question the phone raises before configuring begins.
            app.Answer();

            var configuring = Top<ConfiguringDeviceViewModel>(app);
            // The user network handed to configuring is the home network, even though the phone
            // has joined the plug's network.
            Assert.Equal(World.HomeSSID, configuring.UserWifiInfo.SSID);
            Added(app, plug, Finish(configuring));
        }

        #endregion

        #region Rules and error paths

        /// <summary>
        /// Each row pairs a device SSID with the expected task names. Phoenix adds a search and its
        /// own onboarding step, Glass adds a cloud-data update, and the legacy SSID gives the
        /// shortest list, with no search.
        /// </summary>
        [Theory]
        [InlineData("LORROTRO-HOME-000A", "RunSetupChecks ConnectToDevice ConfigureDevice ReconnectToWifi SearchForDevice OnboardPhoenixDevice GetNewDevice")]
        [InlineData("LORROTRO00000A", "RunSetupChecks ConnectToDevice UpdateGlassCloudData ConfigureDevice ReconnectToWifi SearchForDevice OnboardDevice GetNewDevice")]
        [InlineData(OnboardingUtil.LegacySSID, "RunSetupChecks ConnectToDevice ConfigureDevice ReconnectToWifi OnboardDevice GetNewDevice")]
        public void StepsFollowTheDeviceNetwork(string ssid, string steps)
        {
            using var app = new AppFixture();
            var configuring = new ConfiguringDeviceViewModel();
            // Only the device SSID and an empty user network are needed to build the task list;
            // nothing is run.
            configuring.Prepare(new ConfiguringDeviceViewModel.NavigationParams { DeviceWifi = new WifiItem { SSID = ssid }, UserWifi = new WifiItem() });

            // Each task's method name loses its "Async" suffix, so `ConnectToDeviceAsync` is
            // compared as "ConnectToDevice".
            var names = configuring.ConstructOnboardingTasks().Select(t => t.Method.Name.Replace("Async", ""));

            Assert.Equal(steps, string.Join(" ", names));
        }

        /// <summary>
        /// Checks that appearing raises no `ShowLoading` change on the device list, and that
        /// setting an option's device type raises `Image`.
        /// </summary>
        [Fact]
        public void IosDeviceListShowsNoLoadingHintOverItsOptionsAndAPictureFollowsItsType()
        {
            using var app = new AppFixture();
            var choose = new ChooseDeviceViewModel();
            choose.Prepare();
            var option = new App.Core.Models.iOSOnboarding.ChooseDeviceModel();
            var raised = new System.Collections.Generic.List<string>();
            // Both objects feed one list, so the checks cover events from either.
            choose.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            option.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            choose.ViewAppearing();
            option.DeviceType = App.Core.Schema.iOSOnboarding.NonHomeKitDevice.Glass;

            Assert.DoesNotContain(nameof(choose.ShowLoading), raised);
            Assert.Contains(nameof(option.Image), raised);
        }

        [Fact]
        public async Task PlugNetworkGoneAsksToJoinByHandAndCancels()
        {
            using var app = await HomeAsync();
            var plug = app.World.AddPlug("legacy");
            Prompted(app, plug, "ok");
            // Setting the plug to networked takes it off its own network, so connecting to that
            // network cannot succeed.
            plug.State = DeviceState.Networked;
            Top<NewDeviceViewModel>(app).WifiInformationStep.WifiPassword = HomePassword;
            Top<NewDeviceViewModel>(app).NextButtonClickCommand.Execute(null);
            var configuring = Top<ConfiguringDeviceViewModel>(app);
            // A short retry delay lets the retries run out and reach the join-by-hand question
            // within the ten-second wait.
            configuring.RetryDelay = TimeSpan.FromMilliseconds(100);

            Until(() => configuring.MainButtonText == Resources.ActionCancel, 10);
            Assert.Equal(string.Format(Resources.TitleConnectToWifi, World.AccessPoint(plug).SSID), configuring.OnboardingTitle);
            // Cancel, then confirm with the phone's default answer.
            configuring.MainButtonClickCommand.Execute(null);
            app.Answer();
            // Waiting for the setup to stop makes the title and button checks read the final
            // state.
            Until(() => !configuring.IsSetupInProgress, 10);

            Assert.Equal(Resources.TitleSetupCancelled, configuring.OnboardingTitle);
            Assert.Equal(Resources.ActionBack, configuring.MainButtonText);
        }

        [Fact]
        public void SetupWithoutHomeWifiEndsInItsError()
        {
            using var app = new AppFixture();
            var configuring = new ConfiguringDeviceViewModel();
            // No `UserWifi` is given, so the setup ends at once with the invalid-data error.
            configuring.Prepare(new ConfiguringDeviceViewModel.NavigationParams { DeviceWifi = new WifiItem { SSID = OnboardingUtil.LegacySSID } });

            // `RunOnboarding` returns before the setup ends, so the end is polled.
            configuring.RunOnboarding();

            Until(() => !configuring.IsSetupInProgress, 5);
            Assert.Equal(Resources.ErrorInvalidSetupData, configuring.OnboardingSubtitle);
        }

        [Fact]
        public void ScanThatFailsIsTriedAgain()
        {
            using var app = new AppFixture();
            // A one-second interval lets two scans start well inside the ten-second wait.
            app.World.Network.ScanInterval = TimeSpan.FromSeconds(1);
            app.Start();
            var scans = 0;
            // The failing network service is registered after `Start`. The test then needs a
            // second scan start, which shows that a failed scan does not stop later ones.
            MvvmCross.Mvx.IoCProvider.RegisterSingleton<LorroTro.App.Core.Services.INetworkService>(new WifiOff());
            // The handler may run off the test thread, hence `Interlocked`.
            AppCore.NetworkService.ScanBegun += (s, e) => Interlocked.Increment(ref scans);

            Until(() => scans >= 2, 10);
        }

        #endregion

        #region Helpers

        // A signed-up user on the home screen; the phone scans for Wi-Fi every three seconds, so a
        // prompt is answered before the next scan could raise it again.
        private static async Task<AppFixture> HomeAsync()
        {
            var app = new AppFixture();
            // The scan interval is set before `Start`. The restart after sign-up begins a new
            // session with the user already signed in.
            app.World.Network.ScanInterval = TimeSpan.FromSeconds(2);
            app.Start();
            await app.SignUpAsync("ona@example.com", "Secret-Pass-1");
            app.Restart();
            return app;
        }

        // Waits for the nearby-device prompt and answers it (ok: set up, cancel: not yet).
        private static void Prompted(AppFixture app, SimulatedPlug plug, string answer)
        {
            // Waits for the phone to ask, then checks that the prompt names this plug's network
            // before answering.
            Until(() => Phone.IsAsking, 15);
            Assert.Contains(string.Format(Resources.TitleDeviceFoundName, World.AccessPoint(plug).SSID), app.Output.ToString());
            app.Answer(answer);
        }

        // True once the phone's Wi-Fi scan has run again.
        private static bool NextScan()
        {
            // The handler is subscribed before waiting, so only a scan that completes after this
            // call counts.
            var done = new ManualResetEventSlim();
            EventHandler scanned = (s, e) => done.Set();
            AppCore.NetworkService.ScanComplete += scanned;
            try
            {
                return done.Wait(TimeSpan.FromSeconds(10));
            }
            finally
            {
                // Removed in `finally`, so the shared service does not keep the handler and its
                // event after a timeout.
                AppCore.NetworkService.ScanComplete -= scanned;
            }
        }

        // Opens a Wi-Fi chooser, waits until a scan lists ssid, and taps it.
        private static void Choose(AppFixture app, System.Windows.Input.ICommand field, string ssid)
        {
            field.Execute(null);
            var chooser = Top<ChooseWifiViewModel>(app);
            // The plug may only appear in a later scan, hence the wait of up to 15 s before
            // tapping.
            Until(() => chooser.Data.Any(w => w.Title == ssid), 15);
            chooser.ItemClickCommand.Execute(chooser.Data.First(w => w.Title == ssid));
        }

        // Gives the home password on the Wi-Fi step, begins the setup and waits for its end.
        private static ConfiguringDeviceViewModel Configure(AppFixture app, string password)
        {
            var wizard = Top<NewDeviceViewModel>(app);
            wizard.WifiInformationStep.WifiPassword = password;
            wizard.NextButtonClickCommand.Execute(null);
            // The setup begins on Next; `Finish` waits on the configuring screen it opens.
            return Finish(Top<ConfiguringDeviceViewModel>(app));
        }

        private static ConfiguringDeviceViewModel Finish(ConfiguringDeviceViewModel configuring)
        {
            // A short retry delay keeps failing steps from slowing the test; up to 120 s are
            // allowed for the whole setup.
            configuring.RetryDelay = TimeSpan.FromMilliseconds(200);
            Until(() => !configuring.IsSetupInProgress, 120);
            return configuring;
        }

        // The setup ended well: the plug is on the home network, Finish opens the new device,
        // which is in the account.
        private static void Added(AppFixture app, SimulatedPlug plug, ConfiguringDeviceViewModel configuring)
        {
            Assert.Equal(Resources.TitleDeviceAdded, configuring.OnboardingTitle);
            Assert.Equal(World.HomeSSID, plug.SSID);
            // Finish opens the new device's screen; `Settle` lets that navigation complete first.
            configuring.MainButtonClickCommand.Execute(null);
            app.Settle();
            var device = Top<ViewDeviceViewModel>(app).Entity;
            // `PhysicalAddress.ToString` gives 12 hex digits with no separators, so `Substring(8)`
            // takes the last four. For 02007F00010A that is "010A", which the device name must end
            // with.
            Assert.EndsWith(plug.MacAddress.ToString().Substring(8), device.Name);
            Assert.Contains(AppCore.ActiveUser.Devices, d => d.UUID == device.UUID);
        }

        private static void Until(Func<bool> done, int seconds)
        {
            var clock = Stopwatch.StartNew();
            // Polls every 50 ms. The condition is read once more for the assert, so a success that
            // comes right at the timeout still passes.
            while (!done() && clock.Elapsed.TotalSeconds < seconds)
                Thread.Sleep(50);
            Assert.True(done(), $"not done after {seconds} s");
        }

        /// <summary>
        /// For example "xAyAz" split on "A" gives three parts, so two occurrences; text without the
        /// part gives 0.
        /// </summary>
        private static int Count(string text, string part) => text.Split(part).Length - 1;

        // The phone's Wi-Fi switched off: every scan fails.
        private class WifiOff : LorroTro.App.Core.Services.INetworkService
        {
            public TimeSpan ScanInterval => TimeSpan.FromSeconds(1);

            /// <summary>
            /// The scan fails through a faulted task rather than by throwing when called.
            /// </summary>
            public Task<WifiItem[]> ScanForNetworksAsync() => Task.FromException<WifiItem[]>(new InvalidOperationException("Wi-Fi is off"));
        }

        private static T Top<T>(AppFixture app)
        {
            Until(() => app.Phone.Top is T, 5);
            // The cast goes through `object` because `T` has no constraint.
            return (T)(object)app.Phone.Top;
        }

        #endregion
    }
}
