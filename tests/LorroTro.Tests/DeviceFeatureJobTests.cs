/*
 * Drives the app through the device screen's features and firmware updates, as a user would. Each
 * test builds an AppFixture through HomeAsync with a signed-up user and some plugs. It then moves
 * between screens by running view-model commands, answers dialogs through the fixture as console
 * input, and asserts on the top view model, the printed output and the cloud's outbox. Timing in
 * the cloud is steered through LorroTroCloud.Current, by setting UtcNow or UpdateStepDelay after
 * startup. Each fixture is disposed with "using var", which stops the scanner and deletes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.Api.Cloud;
using LorroTro.Api.Entities;
using LorroTro.App.Core;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.ViewModels;
using MvvmCross.ViewModels;
using Xunit;
using Feature = LorroTro.App.Core.Base.ViewToggleableViewModel<LorroTro.App.Data.Entities.DeviceEntity>;

namespace LorroTro.Tests
{
    /// <summary>The device screen's features (timers, boost, energy, history, support) and firmware updates.</summary>
    public class DeviceFeatureJobTests
    {
        #region Jobs

        [Fact]
        public async Task TimersAreAddedEditedAndDeleted()
        {
            using var app = await HomeAsync(("Lamp", 0x01, "1.0.0"));
            var timers = Open<DeviceTimersViewModel>(app, OpenDevice(app), Feature.TimersFeatureID);

            // The first timer is added for the second service at 7:30; the second keeps the
            // default service, shown as Outlet 1, and takes the second action at 22:15, repeating
            // on Monday and Friday.
            timers.AddTimerClickCommand.Execute(null);
            var add = Top<AddDeviceTimerViewModel>(app);
            add.Time = new TimeSpan(7, 30, 0);
            add.SelectedService = add.Services[1];
            app.Tap(add.SubmitButtonClickCommand);
            timers.AddTimerClickCommand.Execute(null);
            add = Top<AddDeviceTimerViewModel>(app);
            add.Time = new TimeSpan(22, 15, 0);
            add.SelectedAction = add.Actions[1];
            add.RepeatMonday.ToggleState = add.RepeatFriday.ToggleState = true;
            app.Tap(add.SubmitButtonClickCommand);

            Assert.Equal(new[] { "Outlet 1", "Outlet 2" }, timers.Data.Select(t => t.Title));
            // 22:15 is listed as 10:15 followed by a marker, so times are shown on a 12-hour
            // clock.
            Assert.Matches("^10:15 .*, Switch off, Monday, Friday$", timers.Data[0].Description);
            Assert.Matches("^7:30 .*, Switch on$", timers.Data[1].Description);

            timers.ItemClickCommand.Execute(timers.Data[1]);
            var edit = Top<EditDeviceTimerViewModel>(app);
            // The edit screen preselects the timer's own service, so only the time changes.
            Assert.Same(edit.Services[1], edit.SelectedService);
            edit.Time = new TimeSpan(8, 0, 0);
            app.Tap(edit.SubmitButtonClickCommand);
            Assert.Equal("Outlet 2", timers.Data[1].Title);
            Assert.Matches("^8:00 .*, Switch on$", timers.Data[1].Description);

            timers.ItemClickCommand.Execute(timers.Data[0]);
            // Deleting asks for confirmation, and Answer with the default "ok" gives it, which
            // returns to the list.
            Top<EditDeviceTimerViewModel>(app).DeleteTimerClickCommand.Execute(null);
            app.Answer();
            Assert.Same(timers, app.Phone.Top);
            Assert.Equal("Outlet 2", Assert.Single(timers.Data).Title);
        }

        [Fact]
        public async Task BoostSwitchesTheChosenOutletOn()
        {
            using var app = await HomeAsync(("Lamp", 0x01, "1.0.0"));
            var device = OpenDevice(app);
            var boost = Open<AddDeviceBoostViewModel>(app, device, Feature.BoostFeatureID);

            boost.Minutes = 30;
            // The third service is chosen, so the message names Outlet 3.
            boost.SelectedService = boost.Services[2];
            app.Tap(boost.AddBoostButtonClickCommand);
            Assert.Contains("Outlet 3 is switched on for 30 minutes", app.Output.ToString());
            app.Answer();

            Assert.Same(device, app.Phone.Top);
            // Only the chosen outlet is switched on.
            Assert.Equal(new[] { false, false, true }, device.SubToggleables.Select(s => s.ToggleState));
        }

        [Fact]
        public async Task EnergyShowsConsumptionAndCostAtTheUsersTariffAndLivePower()
        {
            // The cloud clock is set three hours back while the heater is switched on, then
            // restored, so the heater has run for three hours at the time the history is read.
            var clock = DateTime.UtcNow.AddHours(-3);
            using var app = await HomeAsync(("Heater", 0x00, "1.4.0"));
            AppCore.ActiveUser.Settings.EnergyTariff = 50;
            AppCore.ActiveUser.Settings.DecimalPlaces = 1;
            var device = OpenDevice(app);
            LorroTroCloud.Current.UtcNow = () => clock;
            app.Tap(device.SubToggleables[0].ToggleCommand);
            LorroTroCloud.Current.UtcNow = () => DateTime.UtcNow;

            var energy = Open<DeviceEnergyViewModel>(app, device, Feature.EnergyFeatureID);
            var history = (AnalyticsHistoricalEnergyModel)Assert.Single(energy.FullScreenData);
            var live = (AnalyticsLiveEnergyModel)Assert.Single(energy.TiledData);
            // The live reading is 60 W at 230 V; 60 / 230 is about 0.26 A.
            Assert.Equal((60d, 230d, 0.26), (live.Wattage, live.Voltage, live.Amperage));
            var titles = new Dictionary<string, string>();
            // Today comes first: after midnight it holds less than the three hours; the last 30 days, shown last, hold them all.
            for (var range = 6; range >= 1; range--)
            {
                // Each pass opens the range dialog and answers with a number from 6 down to 1,
                // keying the title by the range hint it shows.
                energy.ItemClickCommand.Execute(history);
                app.Answer(range.ToString());
                titles[history.DateRangeHint] = history.ConsumptionTitle;
            }

            Assert.Equal(6, titles.Count);
            // Every range shows a small kWh figure with one decimal place and a cost with two.
            Assert.All(titles.Values, t => Assert.Matches(@"^0(\.\d)? kWh, \D*0\.\d\d$", t));
            // Three hours at 60 W is 0.18 kWh, which one decimal place rounds to 0.2. The cost
            // 0.09 matches 0.18 × 50 = 9 read in hundredths.
            Assert.Matches(@"^0\.2 kWh, \D*0\.09$", titles["Used in the last 7 days"]);
            Assert.Equal(titles["Used in the last 7 days"], titles["Used in the last 30 days"]);
            AppCore.ActiveUser.Settings.DecimalPlaces = 2;
            // The title already loaded reflects the new setting without another range being
            // chosen.
            Assert.StartsWith("0.18 kWh", history.ConsumptionTitle);
        }

        [Fact]
        public async Task HistoryShowsSwitchingAndStatusNewestFirstUnderTheNewNames()
        {
            using var app = await HomeAsync(("Lamp", 0x01, "1.0.0"));
            var device = OpenDevice(app);
            // The second outlet is switched on, renamed through its click dialog, switched off,
            // and the device is then renamed and taken offline, so events fall both before and
            // after the renames.
            app.Tap(device.SubToggleables[1].ToggleCommand);
            device.SubToggleableClickCommand.Execute(device.SubToggleables[1]);
            app.Answer("Reading light");
            device.SubToggleables[1].ToggleCommand.Execute(null);
            device.RenameClickCommand.Execute(null);
            app.Answer("Desk");
            LorroTroCloud.Current.SetOnline(device.Entity.UUID, false);

            var history = Open<HistoryViewModel>(app, device, Feature.HistoryFeatureID);

            // Every event, including those logged before the renames, is titled with the current
            // device and outlet names.
            Assert.Equal(new[]
            {
                "Desk went offline", "Desk is no longer in use", "Reading light switched off by another app",
                "Desk is in use", "Reading light switched on by another app", "Desk was added"
            }, history.Data.Select(e => e.Title));
            // The list must already be in timestamp order, newest first.
            Assert.Equal(history.Data.OrderByDescending(e => e.Event.Timestamp), history.Data);
        }

        [Fact]
        public async Task SupportOpensAnArticleRefusesAnEmptyMessageAndSendsARequest()
        {
            using var app = await HomeAsync(("Lamp", 0x01, "1.0.0"));
            var support = Open<DeviceSupportViewModel>(app, OpenDevice(app), Feature.SupportFeatureID);
            Assert.Equal("Setting up your device", support.Categories[0].Text);
            Assert.Same(support.OtherOption, support.Categories.Last());

            support.SelectedRequestType = support.RequestTypes[1];
            // The article opens in the web view, and Back returns to the support screen.
            support.ArticleClickCommand.Execute(support.Articles.Single());
            Assert.EndsWith("/articles/setup-power", Top<WebViewViewModel>(app).Url);
            app.Phone.Back();
            // With no comment the criteria are unmet, so submitting only shows a snackbar and
            // stays on the screen.
            Assert.False(support.CriteriaMet);
            app.Tap(support.SubmitButtonClickCommand);
            Assert.Contains("[snackbar] Please describe your question or problem.", app.Output.ToString());
            Assert.Same(support, app.Phone.Top);

            support.Comments = "Outlet 3 does not switch";
            Assert.True(support.CriteriaMet);
            app.Tap(support.SubmitButtonClickCommand);
            app.Answer();

            Assert.IsType<ViewDeviceViewModel>(app.Phone.Top);
            // The mail subject names the chosen request type and the first category.
            Assert.Equal("We have received your problem about Setting up your device", LorroTroCloud.Current.Outbox.Last().Subject);
        }

        [Fact]
        public async Task FirmwareUpdatesOneThenAllShowProgressAndEndUpToDate()
        {
            // Four plugs are added, but the list asserted next leaves out the Heater at 1.4.0.
            using var app = await HomeAsync(("Lamp", 0x01, "1.0.0"), ("Fan", 0x00, "1.2.0"), ("Heater", 0x00, "1.4.0"), ("Porch", 0x40, "2.0.0"));
            // Short update steps keep each update to a fraction of a second.
            LorroTroCloud.Current.UpdateStepDelay = TimeSpan.FromMilliseconds(20);
            var updates = OpenFirmwareUpdates(app);
            var models = updates.Data.OfType<FirmwareUpdateModel>().ToList();
            Assert.Equal(new[] { "Lamp", "Fan", "Porch" }, models.Select(m => m.Device.Name));
            Assert.Equal("New version: 2.2.0", models[2].Description);
            Assert.Same(updates.UpdateAllActionModel, updates.Data[0]);
            var shown = new List<string>();
            // Every property change records the description, so progress texts that pass quickly
            // are still caught.
            models[1].PropertyChanged += (s, e) => shown.Add(models[1].Description);

            models[1].ApplyUpdateCommand.Execute(null);
            // Starting an update takes two dialogs, each answered with "ok".
            app.Answer();
            app.Answer();
            Until(() => models[1].IsUpdateComplete);
            Assert.Contains("Progress: 50%", shown);
            // Other updates are still waiting, so the "update all" row stays first.
            Assert.Same(updates.UpdateAllActionModel, updates.Data[0]);

            updates.UpdateAllActionModel.ActionButtonClickCommand.Execute(null);
            app.Answer();
            app.Answer();
            Until(() => models.All(m => m.IsUpdateComplete));
            // Once nothing is left to start, the "update all" row is removed.
            Assert.DoesNotContain(updates.UpdateAllActionModel, updates.Data);

            app.Phone.Back();
            // Opening the screen again after Back shows no updates.
            Assert.True(OpenFirmwareUpdates(app).IsDataEmpty);
        }

        #endregion

        #region Rules

        [Fact]
        public async Task TimerListLoadsTheNextPageOnceWithoutRepeats()
        {
            using var app = await HomeAsync(("Heater", 0x00, "1.4.0"));
            var device = AppCore.ActiveUser.Devices.Single();
            // Thirty-one timers, one minute apart, are made straight through the API, one more
            // than the first page holds.
            for (var i = 0; i < 31; i++)
                await AppCore.ApiClient.Devices.AddDeviceTimerAsync(device.UUID, new DeviceTimerAddEntity { Action = true, DateTime = DateTime.UtcNow.AddMinutes(i), ServiceUUID = device.Services.First().UUID });
            var timers = Open<DeviceTimersViewModel>(app, OpenDevice(app), Feature.TimersFeatureID);
            Assert.Equal(30, timers.Data.Count);

            // Loading twice must add only the missing timer, with no duplicates, even though the
            // second call finds nothing more.
            timers.LoadNextPage();
            app.Settle();
            timers.LoadNextPage();
            app.Settle();

            Assert.Equal(31, timers.Data.Select(t => ((TimerEntity)t.Data).UUID).Distinct().Count());
            Assert.Equal(31, timers.Data.Count);
        }

        [Fact]
        public async Task RepeatingTimerOnTodayWhoseTimeHasPassedIsDueNextWeek()
        {
            using var app = await HomeAsync(("Lamp", 0x01, "1.0.0"));
            Open<DeviceTimersViewModel>(app, OpenDevice(app), Feature.TimersFeatureID).AddTimerClickCommand.Execute(null);
            var add = Top<AddDeviceTimerViewModel>(app);
            // Midnight today has already passed whenever the test runs.
            add.Time = TimeSpan.Zero;
            // The day name from DateTime maps onto the repetition enum by name.
            var today = Enum.Parse<LorroTro.Api.Schema.TimerRepetition>(DateTime.Now.DayOfWeek.ToString());

            // The next run is midnight seven days on, compared in UTC.
            Assert.Equal(DateTime.Today.AddDays(7).ToUniversalTime(), add.GetTimerDateTime(today));
        }

        [Fact]
        public async Task FirmwareUpdateFailsWhenTheDeviceDropsOff()
        {
            using var app = await HomeAsync(("Fan", 0x00, "1.2.0"));
            // Longer steps leave time to take the device offline while the update runs.
            LorroTroCloud.Current.UpdateStepDelay = TimeSpan.FromMilliseconds(300);
            var model = Assert.Single(OpenFirmwareUpdates(app).Data.OfType<FirmwareUpdateModel>());

            model.ApplyUpdateCommand.Execute(null);
            app.Answer();
            app.Answer();
            Until(() => model.Device.FirmwareUpdateProgress >= 10);
            LorroTroCloud.Current.SetOnline(model.Device.UUID, false);

            Until(() => model.HasUpdateFailed);
            Assert.False(model.IsUpdateComplete);
            // After a failure the command is removed, so the update can't be started again from
            // that row.
            Assert.Null(model.ApplyUpdateCommand);
            Assert.Contains("[alert] Update failed: The update of Fan failed.", app.Output.ToString());
        }

        [Fact]
        public async Task FirmwareUpdateStartedOnScreenIsAnnouncedAndItsRowRemoved()
        {
            using var app = await HomeAsync(("Fan", 0x00, "1.2.0"), ("Lamp", 0x01, "1.0.0"));
            LorroTroCloud.Current.UpdateStepDelay = TimeSpan.FromMilliseconds(20);
            var updates = OpenFirmwareUpdates(app);
            var fan = updates.Data.OfType<FirmwareUpdateModel>().Single(m => m.Device.Name == "Fan");

            fan.ApplyUpdateCommand.Execute(null);
            app.Answer();
            app.Answer();
            // One update is left to start: "update all" goes.
            Assert.DoesNotContain(updates.UpdateAllActionModel, updates.Data);
            Until(() => fan.IsUpdateComplete);
            Assert.Contains("[snackbar] Fan is up to date.", app.Output.ToString());
            // The finished row stays five seconds.
            Assert.True(SpinWait.SpinUntil(() => !updates.Data.Contains(fan), 10000));
        }

        #endregion

        #region Helpers

        // A signed-up user with plugs added by MAC (name, type code, firmware), started again on the home screen.
        private static async Task<AppFixture> HomeAsync(params (string Name, int Type, string Firmware)[] plugs)
        {
            // Start runs before sign-up because the client the fixture uses is set up by the app
            // start.
            var app = new AppFixture();
            app.Start();
            await app.SignUpAsync("dee@example.com", "Secret-Pass-1");
            // The last byte of the MAC is the index in two hex digits, so index 10 gives "0a" and
            // every plug differs.
            for (var i = 0; i < plugs.Length; i++)
                await AppCore.ApiClient.Devices.AddDeviceAsync(new DeviceAddEntity { Name = plugs[i].Name, MacAddress = $"02:00:7f:00:02:{i:x2}", FirmwareVersion = plugs[i].Firmware, TypeCode = plugs[i].Type });
            // The restart makes the app load the added devices at start, as a new process would.
            app.Restart();
            return app;
        }

        // Taps the first device of the list.
        private static ViewDeviceViewModel OpenDevice(AppFixture app)
        {
            var devices = Top<MainViewModel>(app).DevicesViewModel;
            devices.ItemClickCommand.Execute(devices.Data[0]);
            app.Settle();
            return Top<ViewDeviceViewModel>(app);
        }

        // Taps a feature of the device screen.
        private static T Open<T>(AppFixture app, ViewDeviceViewModel device, string feature)
        {
            // The feature is matched on the item's Data; Single fails the test if the device does
            // not offer it exactly once.
            device.FeatureClickCommand.Execute(device.Features.Single(f => feature.Equals(f.Data)));
            app.Settle();
            return Top<T>(app);
        }

        private static FirmwareUpdatesViewModel OpenFirmwareUpdates(AppFixture app)
        {
            // From the home screen this opens the account options; after Back from the updates
            // screen those options are already on top, so the tap is skipped.
            if (app.Phone.Top is MainViewModel main)
                main.AccountOptionsButtonClickCommand.Execute(null);
            var account = Top<AccountOptionsViewModel>(app);
            // The fifth account option leads to the firmware updates screen, which the next line
            // asserts.
            account.ItemClickCommand.Execute(account.Data[4]);
            app.Settle();
            return Top<FirmwareUpdatesViewModel>(app);
        }

        /// <summary>
        /// Fails if the top screen is of another type, and returns it cast otherwise.
        /// </summary>
        private static T Top<T>(AppFixture app) => Assert.IsType<T>(app.Phone.Top);

        private static void Until(Func<bool> condition)
        {
            // Polls up to 100 times, 50 ms apart, for about five seconds, then asserts once more
            // so a timeout fails the test.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        #endregion
    }
}
