/*
 * Drives the account-menu screens of a signed-up user and checks that the settings are saved, sent
 * and used elsewhere in the app. `AccountAsync` signs up, adds MINI plugs through the API,
 * restarts the app and opens the account menu. `Open` taps a row by its index, so the tests depend
 * on the menu order: 0 profile through 7 about, and 8 developer options once unlocked. A save is
 * detected in the console output: `Saved` waits for the count of "user uuid" lines to grow, and
 * `Until` polls for up to about ten seconds. Restarts in the middle of a test check that a value
 * survives being reloaded.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.Api.Cloud;
using LorroTro.Api.Entities;
using LorroTro.App.Core;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Services;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Data.Schema;
using LorroTro.ConsoleHost;
using MvvmCross;
using Xunit;
using AndroidNewDevice = LorroTro.App.Core.ViewModels.AndroidOnboarding.NewDeviceViewModel;

namespace LorroTro.Tests
{
    /// <summary>The settings, support and about jobs, from the account menu.</summary>
    public class SettingsJobTests
    {
        #region Jobs

        [Fact]
        public async Task AccountMenuOpensEachScreen()
        {
            using var app = await AccountAsync();
            var expected = new[]
            {
                typeof(ProfileViewModel), typeof(ActiveLoginsViewModel), typeof(DarkModeModel), typeof(EnergyTariffModel),
                typeof(FirmwareUpdatesViewModel), typeof(SetupAssistanceModel), typeof(AppSupportViewModel), typeof(AboutAppViewModel)
            };

            // Each row is opened and then left with Back, so the loop always taps from the account
            // menu.
            for (var i = 0; i < expected.Length; i++)
            {
                var screen = Open(app, i);
                // Some rows open a shared edit screen, and the type of its first item tells which
                // screen it is.
                Assert.Equal(expected[i], screen is EditAccountOptionsViewModel edit ? edit.Data[0].GetType() : screen.GetType());
                app.Settle();
                app.Phone.Back();
            }
            Assert.IsType<AccountOptionsViewModel>(app.Phone.Top);
        }

        [Fact]
        public async Task DisplaySettingsAreSavedSentAndShownInTimers()
        {
            using var app = await AccountAsync(("Lamp", "00000000"));
            var display = (EditAccountOptionsViewModel)Open(app, 2);
            var theme = (DarkModeModel)display.Data[0];
            // The styles come in the order Light, Dark, Auto, so `Styles[1]` below is Dark.
            Assert.Equal(new[] { DarkModeStyle.Light, DarkModeStyle.Dark, DarkModeStyle.Auto }, theme.Styles.Select(s => (DarkModeStyle)s.Data));

            // Each change is expected to apply and send analytics at once, with no save button.
            theme.SelectedStyle = theme.Styles[1];
            ((TimeFormatModel)display.Data[1]).UseTwentyFourHourView = true;

            Assert.Equal(DarkModeStyle.Dark, Mvx.IoCProvider.Resolve<IStylingService>().DarkModeStyle);
            Until(() => app.Output.ToString().Contains("[analytics] user time_format=24 Hour"));
            Assert.Contains("[analytics] user dark_mode=Dark", app.Output.ToString());
            var device = AppCore.ActiveUser.Devices.Single();
            // A timer at 15:30 UTC today; after the restart its description must begin with a
            // two-digit "hh:mm, ", which the 24-hour setting is expected to give.
            await AppCore.ApiClient.Devices.AddDeviceTimerAsync(device.UUID, new DeviceTimerAddEntity
            {
                Action = true, DateTime = DateTime.UtcNow.Date.AddHours(15.5), ServiceUUID = device.Services.First().UUID
            });
            app.Restart();

            Assert.Equal(DarkModeStyle.Dark, AppCore.ActiveUser.Settings.DarkModeStyle);
            var timers = OpenTimers(app);
            Assert.Matches(new Regex(@"^\d\d:\d\d, "), Assert.Single(timers.Data).Description);
        }

        [Fact]
        public async Task EnergySettingsAreSavedAndUsedByEnergyScreen()
        {
            using var app = await AccountAsync(("Meter", "00000000"));
            var energy = (EditAccountOptionsViewModel)Open(app, 3);
            var tariff = (EnergyTariffModel)energy.Data[0];

            // Text that does not parse leaves the tariff at 0.
            tariff.Result = "abc";
            Assert.Equal(0f, AppCore.ActiveUser.Settings.EnergyTariff);
            tariff.Result = "21.456";
            ((DefaultDateRangeModel)energy.Data[1]).SelectedDefaultDateRange = ((DefaultDateRangeModel)energy.Data[1]).DateRanges[2];
            ((DecimalPlacesModel)energy.Data[2]).DecimalPlaces = 3;
            // Both changes must be sent before the restart, or the reload could miss them.
            Until(() => app.Output.ToString().Contains("set_decimal_places decimal_places=3") && app.Output.ToString().Contains("set_energy_tariff"));
            app.Restart();

            // 21.456 is stored rounded to two decimal places, as 21.46.
            Assert.Equal(21.46f, AppCore.ActiveUser.Settings.EnergyTariff);
            var main = (MainViewModel)app.Phone.Top;
            // Tab 2 holds the analytics, where the energy chart must use the chosen date range and
            // decimal places.
            app.Phone.SwitchTab(2);
            app.Settle();
            var chart = main.AnalyticsViewModel.FullScreenData.OfType<AnalyticsHistoricalEnergyModel>().Single();
            Assert.Equal((DateRange)((DefaultDateRangeModel)energy.Data[1]).DateRanges[2].Data, chart.DateRange);
            Assert.Equal(3, chart.DecimalPlaces);
        }

        [Fact]
        public async Task SavedWifiPasswordIsOfferedByOnboarding()
        {
            using var app = await AccountAsync();
            var setup = (SetupAssistanceModel)((EditAccountOptionsViewModel)Open(app, 5)).Data.Single();

            // The password saved here must be filled in by the Android onboarding Wi-Fi step after
            // the restart.
            Saved(app, () => setup.Result = "MyHomePass1");
            app.Restart();

            var main = (MainViewModel)app.Phone.Top;
            main.DevicesViewModel.AddDeviceButtonClickCommand.Execute(null);
            var onboarding = Assert.IsType<AndroidNewDevice>(app.Phone.Top);
            Assert.Equal("MyHomePass1", onboarding.WifiInformationStep.WifiPassword);
        }

        [Fact]
        public async Task TenTapsUnlockDeveloperOptionsWhoseBlacklistHidesVariants()
        {
            using var app = await AccountAsync(("Lamp", "00000001"), ("Heater", "0000abcd"));
            var about = (AboutAppViewModel)Open(app, 7);
            for (var i = 0; i < 10; i++)
                about.ImageClickCommand.Execute(null);
            // `Answer` returns true only when a question was pending, here the one raised by
            // unlocking.
            Assert.True(Phone.Answer(""));
            app.Phone.Back();

            var account = (AccountOptionsViewModel)app.Phone.Top;
            var developer = (EditAccountOptionsViewModel)Open(app, 8);
            // Unlocking adds a ninth row to the account menu.
            Assert.Equal(9, account.Data.Count);
            // "0000ABCD" hides the Heater, whose variant is "0000abcd", so the match ignores case,
            // while the Lamp stays.
            Saved(app, () => ((VariantBlacklistModel)developer.Data[1]).Result = "0000ABCD");
            app.Phone.Back();
            app.Phone.Back();
            var devices = ((MainViewModel)app.Phone.Top).DevicesViewModel;
            devices.RefreshCommand.Execute(null);
            app.Settle();

            Assert.Equal("Lamp", Assert.Single(devices.Data).Name);
        }

        [Fact]
        public async Task QuestionIsSentToCloud()
        {
            using var app = await AccountAsync();
            var support = (AppSupportViewModel)Open(app, 6);
            app.Settle();
            // The categories come from the cloud, hence the settle before reading them.
            Assert.Equal("Getting started", support.Categories[0].Text);
            Assert.Single(support.Categories, c => c.Text == "Other");

            support.Comments = "How do I rename a plug?";
            support.SubmitButtonClickCommand.Execute(null);
            // The answer "2" picks the choice that gives the "Other" subject; the second answer
            // dismisses the confirmation.
            Assert.True(Phone.Answer("2"));
            app.Settle();
            Assert.True(Phone.Answer(""));

            Assert.IsType<AccountOptionsViewModel>(app.Phone.Top);
            // The cloud's last outgoing message confirms the question.
            Assert.Equal("We have received your question about Other", LorroTroCloud.Current.Outbox.Last().Subject);
        }

        [Fact]
        public async Task ArticleOpensInWebViewWithItsTitle()
        {
            using var app = await AccountAsync();
            var support = (AppSupportViewModel)Open(app, 6);
            app.Settle();
            // Request type 1 is a problem, and category 2 has exactly one article.
            support.SelectedRequestType = support.RequestTypes[1];
            support.SelectedCategory = support.Categories[2];

            support.ArticleClickCommand.Execute(support.Articles.Single());

            var page = Assert.IsType<WebViewViewModel>(app.Phone.Top);
            Assert.Equal("Wi-Fi and setup", page.Title);
            Assert.EndsWith("/wifi-setup", page.Url);
        }

        [Fact]
        public async Task AboutValuesShowAndCopy()
        {
            using var app = await AccountAsync();
            var about = (AboutAppViewModel)Open(app, 7);

            // Tapping the first row copies the app version to the console clipboard and shows a
            // toast.
            about.ItemClickCommand.Execute(about.Data[0]);

            Assert.NotEmpty(about.AppVersionItem.Value);
            Assert.Equal(about.AppVersionItem.Value, ((ConsoleClipboardService)Mvx.IoCProvider.Resolve<IClipboardService>()).Text);
            Assert.Contains("[toast] Copied to clipboard.", app.Output.ToString());
        }

        #endregion

        #region Rules

        [Fact]
        public async Task TariffBlankResetsAndLargeIsCapped()
        {
            using var app = await AccountAsync();
            var tariff = (EnergyTariffModel)((EditAccountOptionsViewModel)Open(app, 3)).Data[0];

            // 1234.5 is capped at 1000, and blank text resets the tariff to 15.5.
            tariff.Result = "1234.5";
            Assert.Equal(1000f, AppCore.ActiveUser.Settings.EnergyTariff);
            Saved(app, () => tariff.Result = " ");
            Assert.Equal(15.5f, AppCore.ActiveUser.Settings.EnergyTariff);
        }

        [Fact]
        public async Task PauseBetweenTapsRestartsTheCount()
        {
            using var app = await AccountAsync();
            var about = (AboutAppViewModel)Open(app, 7);

            for (var i = 0; i < 9; i++)
                about.ImageClickCommand.Execute(null);
            // The pause before the tenth tap starts the count again, so ten taps in all do not
            // unlock.
            Thread.Sleep(800);
            about.ImageClickCommand.Execute(null);

            Assert.False(AppCore.ActiveUser.Settings.DeveloperOptionsEnabled);
        }

        [Fact]
        public async Task DeveloperOptionsSaveThatFailsIsShown()
        {
            using var app = await AccountAsync();
            var about = (AboutAppViewModel)Open(app, 7);

            // With the database folder gone the save fails.
            App.Data.DataCore.DatabaseFolder = System.IO.Path.Combine(app.Folder, "gone");
            for (var i = 0; i < 10; i++)
                about.ImageClickCommand.Execute(null);
            Until(() => app.Output.ToString().Contains("[snackbar] " + App.Core.Properties.Resources.ErrorUnknown));
            App.Data.DataCore.DatabaseFolder = app.Folder;
        }

        [Fact]
        public async Task ProblemWithoutArticleIsSentStraightAway()
        {
            using var app = await AccountAsync();
            var support = (AppSupportViewModel)Open(app, 6);
            app.Settle();
            support.SelectedRequestType = support.RequestTypes[1];
            support.SelectedCategory = support.Categories.Single(c => c.Text == "Ideas and feedback");
            support.Comments = "A dimmer would be nice";

            support.SubmitButtonClickCommand.Execute(null);
            app.Settle();
            Assert.True(Phone.Answer(""));

            // This category has no article, so Submit sends the problem with only the final
            // confirmation.
            Assert.Empty(support.Articles);
            Assert.Equal("We have received your problem about Ideas and feedback", LorroTroCloud.Current.Outbox.Last().Subject);
        }

        [Fact]
        public async Task ProblemShowsCategoriesArrivingLaterAndTheirArticleAfterAQuestion()
        {
            using var app = await AccountAsync();
            // Built without navigation, so the request type can be set before the view appears and
            // the categories arrive afterwards.
            var support = new AppSupportViewModel();
            support.Prepare();
            support.SelectedRequestType = support.RequestTypes[1];
            var raised = new System.Collections.Generic.List<string>();
            support.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            support.ViewAppearing();
            app.Settle();
            Assert.Contains(nameof(support.ShowCategories), raised);
            // Switching to question and back to problem reloads the articles, now that the
            // categories are present.
            support.SelectedRequestType = support.RequestTypes[0];
            support.SelectedRequestType = support.RequestTypes[1];

            Assert.EndsWith("/getting-started", support.Articles.Single().Link);
        }

        #endregion

        #region Helpers

        // A signed-up user with the given MINI plugs (name, variant), started again on the account menu.
        private static async Task<AppFixture> AccountAsync(params (string Name, string Variant)[] plugs)
        {
            var app = new AppFixture();
            app.Start();
            await app.SignUpAsync("ann@example.com", "Secret-Pass-1");
            // The MACs follow the plug index, so index 1 gets 02:00:7f:00:01:01.
            for (var i = 0; i < plugs.Length; i++)
                await AppCore.ApiClient.Devices.AddDeviceAsync(new DeviceAddEntity { Name = plugs[i].Name, MacAddress = $"02:00:7f:00:01:{i:x2}", TypeCode = 0, Variant = plugs[i].Variant });
            app.Restart();
            ((MainViewModel)app.Phone.Top).AccountOptionsButtonClickCommand.Execute(null);
            return app;
        }

        // Taps row N of the account menu.
        private static MvvmCross.ViewModels.IMvxViewModel Open(AppFixture app, int row)
        {
            var account = (AccountOptionsViewModel)app.Phone.Top;
            account.ItemClickCommand.Execute(account.Data[row]);
            return app.Phone.Top;
        }

        // The device's timer list, from its screen.
        private static DeviceTimersViewModel OpenTimers(AppFixture app)
        {
            var devices = ((MainViewModel)app.Phone.Top).DevicesViewModel;
            devices.ItemClickCommand.Execute(devices.Data.Single());
            var device = (ViewDeviceViewModel)app.Phone.Top;
            app.Settle();
            // Picks the timers feature by its ID among the device's features.
            device.FeatureClickCommand.Execute(device.Features.Single(f => ViewToggleableViewModel<App.Data.Entities.DeviceEntity>.TimersFeatureID.Equals(f.Data)));
            app.Settle();
            return (DeviceTimersViewModel)app.Phone.Top;
        }

        // Makes a change and waits until the settings have been saved (each save sends the user properties).
        private static void Saved(AppFixture app, Action change)
        {
            // Counts over the whole output, so only saves after the change raise the count.
            int Saves() => Regex.Matches(app.Output.ToString(), "user uuid").Count;
            var before = Saves();
            change();
            Until(() => Saves() > before);
        }

        private static void Until(Func<bool> condition)
        {
            // Up to 100 tries, 100 ms apart: about ten seconds before the assert fails.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        #endregion
    }
}
