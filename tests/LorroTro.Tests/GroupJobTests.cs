/*
 * Exercises the groups tab, a group's screen and features, and the energy overview through an
 * AppFixture. HomeAsync signs a user up, adds a three-outlet power strip, a mini plug and a
 * two-gang glass switch through the API client, and restarts on the home screen. Member turns a
 * device name and an index into a group item, and GroupAsync creates a group from such items in
 * the cloud and loads it through the app's client. Groups, Card, OpenGroup and OpenFeature refresh
 * the groups tab and go down to a group's screen or one of its features. Outcomes are checked on
 * the view models, in app.Output, and in the cloud through CloudStatesAsync, which reads each
 * member's power state in the group's order.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.Api.Entities;
using LorroTro.App.Core;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Data.Entities;
using Color = LorroTro.App.Data.Schema.Color;
using LorroTro.DeviceFramework;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using Feature = LorroTro.App.Core.Base.ViewToggleableViewModel<LorroTro.App.Data.Entities.GroupEntity>;

namespace LorroTro.Tests
{
    /// <summary>The groups tab, a group's screen and its features, and the energy overview tab.</summary>
    public class GroupJobTests
    {
        #region Jobs

        [Fact]
        public async Task GroupsTabListsAndRefreshesFromCloud()
        {
            using var app = await HomeAsync();
            var groups = Groups(app);
            // The group is made directly through the API, so it appears on the tab only after a
            // refresh.
            var group = await AppCore.ApiClient.Groups.AddGroupAsync(new GroupAddEntity { Name = "Hall", Items = new[] { Member("Mini"), Member("Glass") } });

            Refresh(app, groups);
            Assert.Equal("Hall", Assert.Single(groups.Data).Name);

            // Deleting it in the cloud and refreshing again must empty the list and flag it as
            // empty.
            await AppCore.ApiClient.Groups.DeleteGroupAsync(group.UUID);
            Refresh(app, groups);
            Assert.Empty(groups.Data);
            Assert.True(groups.IsDataEmpty);
        }

        [Fact]
        public async Task CreateGroupNeedsTwoOutletsAndName()
        {
            using var app = await HomeAsync();
            Groups(app).AddGroupButtonClickCommand.Execute(null);
            app.Settle();
            var add = Top<AddGroupViewModel>(app);
            var name = Assert.IsType<TextInputModel>(add.Data[0]);
            // Six rows, one for each outlet or switch: three on the strip, one on the mini plug
            // and two on the glass switch.
            Assert.Equal(6, add.Data.OfType<AddToGroupModel>().Count());

            // A save with only one item picked must be refused with the two-device message.
            add.ItemClickCommand.Execute(add.Data.OfType<AddToGroupModel>().First(m => m.Title == "Power strip, Outlet 1"));
            add.SaveClickCommand.Execute(null);
            add.ItemClickCommand.Execute(add.Data.OfType<AddToGroupModel>().First(m => m.Title == "Mini"));
            // With a second item picked, a name of only spaces counts as missing. The padded name
            // is then saved trimmed to Living room.
            name.Result = "  ";
            add.SaveClickCommand.Execute(null);
            name.Result = " Living room ";
            add.SaveClickCommand.Execute(null);
            app.Settle();

            Assert.Contains("[snackbar] Choose at least two devices.", app.Output.ToString());
            Assert.Contains("[snackbar] Enter a group name.", app.Output.ToString());
            var row = Assert.Single(Groups(app).Data);
            Assert.Equal("Living room", row.Name);
            // The two items resolve to their devices' names, and the cloud holds the same two
            // items.
            Assert.Equal(new[] { "Mini", "Power strip" }, row.Entity.Items.Select(i => i.Device.Name).OrderBy(n => n));
            Assert.Equal(2, (await AppCore.ApiClient.Groups.GetGroupAsync(row.Entity.UUID)).Items.Count);
        }

        [Fact]
        public async Task GroupCardSwitchesEveryMember()
        {
            using var app = await HomeAsync();
            // The members are the strip's second outlet by caption, the mini plug and the glass
            // switch's first switch.
            await GroupAsync(Member("Power strip", 1), Member("Mini"), Member("Glass"));
            var card = Card(app);

            // One tap on the group card switches every member on in the cloud, and a second tap
            // switches them all off.
            card.ToggleCommand.Execute(null);
            app.Settle();
            Assert.True(card.ToggleState);
            Assert.Equal(new[] { true, true, true }, await CloudStatesAsync(card.Entity));

            card.ToggleCommand.Execute(null);
            app.Settle();
            Assert.False(card.ToggleState);
            Assert.Equal(new[] { false, false, false }, await CloudStatesAsync(card.Entity));
        }

        [Fact]
        public async Task GroupScreenRenamesSwitchesPicturesRemovesAndDeletes()
        {
            using var app = await HomeAsync();
            await GroupAsync(Member("Power strip"), Member("Power strip", 1), Member("Mini"));
            var view = OpenGroup(app);
            var picture = Path.Combine(app.Folder, "pic.png");
            // An 8 by 8 red PNG written to the fixture's folder serves as the picture file.
            using (var image = new Image<Rgba32>(8, 8, new Rgba32(255, 0, 0)))
                image.SaveAsPng(picture);

            view.RenameClickCommand.Execute(null);
            app.Answer("Lounge");
            // Toggling the first listed member from the group screen must switch that member on in
            // the cloud.
            var member = view.SubToggleables[0];
            member.ToggleCommand.Execute(null);
            // Action 2 of the picture sheet takes a file path, as on the device screen.
            view.ImageClickCommand.Execute(null);
            app.Answer("2");
            app.Answer(picture);
            Assert.Equal("Lounge", view.Title);
            Assert.True(await CloudStateAsync(member.Device.UUID, member.Service.UUID));
            var chosen = view.Image;
            // After the restart, the name and the image must come back from storage and the cloud
            // rather than from the old view model.
            app.Restart();

            view = OpenGroup(app);
            Assert.Equal("Lounge", view.Entity.Name);
            Assert.Equal(chosen, view.Image);
            // Option 1 of a member's sheet removes the member, and Answer confirms. The group
            // drops from three members to two, both here and in the cloud.
            view.SubToggleableClickCommand.Execute(view.SubToggleables[0]);
            app.Answer("1");
            app.Answer();
            Assert.Equal(2, view.SubToggleables.Count);
            Assert.Equal(2, (await AppCore.ApiClient.Groups.GetGroupAsync(view.Entity.UUID)).Items.Count);

            // Deleting the whole group after confirming must empty both the groups tab and the
            // cloud's list.
            view.DeleteButtonClickCommand.Execute(null);
            app.Answer();
            Assert.Empty(Groups(app).Data);
            Assert.Empty(await AppCore.ApiClient.Groups.ListGroupsAsync());
        }

        [Fact]
        public async Task GroupPictureThatCannotBeSavedIsPutBack()
        {
            using var app = await HomeAsync();
            await GroupAsync(Member("Power strip"), Member("Mini"));
            var view = OpenGroup(app);
            var before = view.Image;

            // With the database folder gone the save fails.
            App.Data.DataCore.DatabaseFolder = Path.Combine(app.Folder, "gone");
            view.OnImageChosen(LorroTro.App.Client.Properties.Resources.ImageLorroTroMini);
            app.Settle();
            // Set back before the assertions, so the reads after this line use the working folder.
            App.Data.DataCore.DatabaseFolder = app.Folder;

            // The failed save must leave the earlier picture on screen and report the generic
            // error text.
            Assert.Equal(before, view.Image);
            Assert.Contains("[snackbar] " + App.Core.Properties.Resources.ErrorUnknown, app.Output.ToString());
        }

        [Fact]
        public async Task AddDevicesOffersOnlyNonMembers()
        {
            using var app = await HomeAsync();
            await GroupAsync(Member("Power strip"), Member("Mini"));
            var view = OpenGroup(app);
            view.AddDevicesClickCommand.Execute(null);
            app.Settle();
            var add = Top<AddGroupItemViewModel>(app);
            // Six outlets and switches minus the two already in the group leave four to offer.
            Assert.Equal(4, add.Data.Count);
            var glass = add.Data.First(d => d.Title == "Glass, Switch 1");

            // One tap adds the item at once: the row is marked added, a snackbar names it, and the
            // cloud group grows to three items.
            add.ItemClickCommand.Execute(glass);
            app.Settle();

            Assert.True(glass.IsAdded);
            Assert.Contains("[snackbar] Glass, Switch 1 added to the group.", app.Output.ToString());
            Assert.Equal(3, (await AppCore.ApiClient.Groups.GetGroupAsync(view.Entity.UUID)).Items.Count);
            // Back on the group screen, the new member must appear, titled by its switch caption
            // alone.
            app.Phone.Back();
            app.Settle();
            Assert.Contains(view.SubToggleables, s => s.Title == "Switch 1");
        }

        [Fact]
        public async Task GroupColourIsSaved()
        {
            using var app = await HomeAsync();
            await GroupAsync(Member("Power strip"), Member("Mini"));
            OpenGroup(app).SettingsClickCommand.Execute(null);
            var settings = Top<GroupSettingsViewModel>(app);
            // Settings row 0 opens the edit screen, whose only row is the colour picker.
            settings.ItemClickCommand.Execute(settings.Data[0]);
            var colour = Assert.IsType<SelectGroupColorModel>(Assert.Single(Top<EditGroupSettingsViewModel>(app).Data));

            colour.DisplayColor = Color.Red;
            app.Settle();
            // The restart shows the colour was persisted, and the group screen must use it as its
            // accent.
            app.Restart();

            Assert.Equal(Color.Red, OpenGroup(app).AccentingColor);
        }

        [Fact]
        public async Task GroupTimersAreAddedEditedDeletedAndPaged()
        {
            using var app = await HomeAsync();
            var group = await GroupAsync(Member("Power strip"), Member("Mini"));
            // One full page of timers, each switching off at 23:00 UTC today, fills the first page
            // before the screen opens.
            for (var i = 0; i < AppCore.AppClient.ItemsPerPage; i++)
                await AppCore.ApiClient.Groups.AddGroupTimerAsync(group.UUID, new GroupTimerAddEntity { Action = false, DateTime = DateTime.UtcNow.Date.AddHours(23) });
            var timers = OpenFeature<GroupTimersViewModel>(app, Feature.TimersFeatureID);
            Assert.Equal(AppCore.AppClient.ItemsPerPage, timers.Data.Count);

            timers.AddTimerClickCommand.Execute(null);
            var add = Top<AddGroupTimerViewModel>(app);
            add.Time = new TimeSpan(7, 30, 0);
            // A 7:30 timer repeating on Monday and Friday. Its description must start with the
            // time and end with the action and the days, with anything allowed between the time
            // and the action.
            add.RepeatMonday.ToggleState = add.RepeatFriday.ToggleState = true;
            app.Tap(add.SubmitButtonClickCommand);
            Assert.Matches("^7:30 .*, Switch on, Monday, Friday$", timers.Data[0].Description);
            Assert.Equal("Group", timers.Data[0].Title);

            // Editing the same timer loads its Friday repeat, and choosing the second action turns
            // Switch on into Switch off.
            timers.ItemClickCommand.Execute(timers.Data[0]);
            var edit = Top<EditGroupTimerViewModel>(app);
            Assert.True(edit.RepeatFriday.ToggleState);
            edit.SelectedAction = edit.Actions[1];
            app.Tap(edit.SubmitButtonClickCommand);
            Assert.Matches("^7:30 .*, Switch off, Monday, Friday$", timers.Data[0].Description);

            // One page plus the added timer now exist in the cloud, so loading the next page
            // brings the list to one page plus one.
            timers.LoadNextPage();
            app.Settle();
            Assert.Equal(AppCore.AppClient.ItemsPerPage + 1, timers.Data.Count);

            // Deleting the edited timer after confirming brings the count back to one page and
            // leaves no entry starting with 7:30.
            timers.ItemClickCommand.Execute(timers.Data[0]);
            Top<EditGroupTimerViewModel>(app).DeleteTimerClickCommand.Execute(null);
            app.Answer();
            Assert.Equal(AppCore.AppClient.ItemsPerPage, timers.Data.Count);
            Assert.DoesNotContain(timers.Data, t => t.Description.StartsWith("7:30"));
        }

        [Fact]
        public async Task GroupBoostSwitchesMembersOn()
        {
            using var app = await HomeAsync();
            await GroupAsync(Member("Power strip"), Member("Glass"));
            var boost = OpenFeature<AddGroupBoostViewModel>(app, Feature.BoostFeatureID);

            // A 15-minute boost raises an alert naming the group and the duration. Once it is
            // answered, the group screen is on top and both members are on in the cloud.
            boost.Minutes = 15;
            boost.AddBoostButtonClickCommand.Execute(null);
            app.Settle();

            Assert.Contains("[alert] Boost started: Group is switched on for 15 minutes.", app.Output.ToString());
            app.Answer();
            var view = Top<ViewGroupViewModel>(app);
            Assert.Equal(new[] { true, true }, await CloudStatesAsync(view.Entity));
        }

        [Fact]
        public async Task GroupEnergyCountsTheMembersThatAreOn()
        {
            using var app = await HomeAsync();
            // Four members: two strip outlets, the mini plug and the glass switch. Switching the
            // card on turns them all on.
            await GroupAsync(Member("Power strip"), Member("Power strip", 1), Member("Mini"), Member("Glass"));
            var card = Card(app);
            card.ToggleCommand.Execute(null);
            app.Settle();
            var energy = OpenFeature<GroupEnergyViewModel>(app, Feature.EnergyFeatureID);

            // Three outlets and one switch are on. The expected wattages in this file step by 60
            // for each outlet that is on and add nothing for the switch, so 3 × 60 = 180.
            Assert.Equal(3, energy.TiledData.OfType<AnalyticsOutletOnCountModel>().Single().OnCount);
            Assert.Equal(1, energy.TiledData.OfType<AnalyticsSwitchOnCountModel>().Single().OnCount);
            Assert.Equal(180, energy.TiledData.OfType<AnalyticsLiveEnergyModel>().Single().Wattage);
            Assert.True(energy.FullScreenData.OfType<AnalyticsHistoricalEnergyModel>().Single().Consumption > 0);

            // Tapping the switch tile lists the switches that are on, by device and caption.
            energy.ItemClickCommand.Execute(energy.TiledData.OfType<AnalyticsSwitchOnCountModel>().Single());
            Assert.Contains("[alert] Switches on: Glass, Switch 1", app.Output.ToString());
        }

        [Fact]
        public async Task EnergyOverviewHasTilesForAllDevices()
        {
            using var app = await HomeAsync();
            // Switched through the app's own client rather than a group: the strip's third outlet
            // by caption, the mini plug, and the glass switch's second switch.
            foreach (var (device, index) in new[] { ("Power strip", 2), ("Mini", 0), ("Glass", 1) })
            {
                var member = Member(device, index);
                await AppCore.AppClient.Devices.ControlDeviceAsync(AppCore.ActiveUser.Devices.Single(d => d.UUID == member.DeviceUUID), member.ServiceUUID, true);
            }
            var main = Top<MainViewModel>(app);
            // Tab 2 holds the energy overview. It is refreshed so it reads the new states.
            app.Phone.SwitchTab(2);
            main.AnalyticsViewModel.RefreshCommand.Execute(null);
            app.Settle();
            var analytics = main.AnalyticsViewModel;

            // Two outlets and one switch are on, so the wattage is 2 × 60 = 120.
            Assert.Equal(2, analytics.TiledData.OfType<AnalyticsOutletOnCountModel>().Single().OnCount);
            Assert.Equal(1, analytics.TiledData.OfType<AnalyticsSwitchOnCountModel>().Single().OnCount);
            Assert.Equal(120, analytics.TiledData.OfType<AnalyticsLiveEnergyModel>().Single().Wattage);
            Assert.True(analytics.FullScreenData.OfType<AnalyticsHistoricalEnergyModel>().Single().Consumption > 0);
        }

        #endregion

        #region Rules

        [Fact]
        public async Task RemovingFromTwoMemberGroupOffersToDeleteIt()
        {
            using var app = await HomeAsync();
            await GroupAsync(Member("Power strip"), Member("Mini"));
            var view = OpenGroup(app);

            // Removing one of only two members would leave a one-member group, so the app offers
            // to delete the group. Confirming returns to the home screen and empties the cloud's
            // list.
            view.SubToggleableClickCommand.Execute(view.SubToggleables[0]);
            app.Answer("1");
            Assert.Contains("[alert] Delete group?", app.Output.ToString());
            app.Answer();

            Assert.IsType<MainViewModel>(app.Phone.Top);
            Assert.Empty(await AppCore.ApiClient.Groups.ListGroupsAsync());
        }

        [Fact]
        public async Task GroupEnergyCardFollowsTheMembers()
        {
            using var app = await HomeAsync();
            await GroupAsync(Member("Power strip"), Member("Mini"), Member("Glass"));
            var card = Card(app);
            card.ToggleCommand.Execute(null);
            app.Settle();
            var view = OpenGroup(app);
            // A local function, so each call reads the group screen's current energy feature
            // rather than a value taken once.
            double Watts() => view.Features.OfType<EnergyFeatureModel>().Single().Wattage;
            // The strip outlet and the mini plug are on, 2 × 60 = 120. After the mini plug is
            // removed, one outlet leaves 60.
            Assert.Equal(120, Watts());

            view.SubToggleableClickCommand.Execute(view.SubToggleables.Single(s => s.Device.Name == "Mini"));
            app.Answer("1");
            app.Answer();

            Assert.Equal(60, Watts());
        }

        [Fact]
        public async Task TimersShowTheLocalTime()
        {
            var zone = Environment.GetEnvironmentVariable("TZ");
            // TZ is saved, set to Asia/Kolkata, and the time zone cache is cleared so that
            // TimeZoneInfo.Local picks up the change. The +5:30 offset makes any mix-up of UTC and
            // local time show as a shifted time.
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            TimeZoneInfo.ClearCachedData();
            try
            {
                using var app = await HomeAsync();
                await GroupAsync(Member("Power strip"), Member("Mini"));
                var timers = OpenFeature<GroupTimersViewModel>(app, Feature.TimersFeatureID);
                timers.AddTimerClickCommand.Execute(null);
                var add = Top<AddGroupTimerViewModel>(app);
                add.Time = new TimeSpan(7, 30, 0);
                app.Tap(add.SubmitButtonClickCommand);

                // The list entry and the edit screen must both show 7:30, the time that was
                // entered.
                Assert.StartsWith("7:30 ", Assert.Single(timers.Data).Description);
                timers.ItemClickCommand.Execute(timers.Data[0]);
                Assert.Equal(new TimeSpan(7, 30, 0), Top<EditGroupTimerViewModel>(app).Time);
            }
            finally
            {
                // Runs even when an assertion fails: the old TZ value is put back and the cache
                // cleared again, so later tests run in their usual zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        #endregion

        #region Helpers

        // A signed-up user with a power strip (three outlets), a mini plug and a two-gang glass switch, on the home screen.
        private static async Task<AppFixture> HomeAsync()
        {
            var app = new AppFixture();
            app.Start();
            await app.SignUpAsync("gus@example.com", "Secret-Pass-1");
            // Each device gets a MAC ending in its index formatted as two hex digits, giving 01,
            // 02 and 03.
            foreach (var (name, type, variant, i) in new[] { ("Power strip", 0x01, "00000000", 1), ("Mini", 0x00, "00000000", 2), ("Glass", 0x40, "00000001", 3) })
                await AppCore.ApiClient.Devices.AddDeviceAsync(new DeviceAddEntity { Name = name, MacAddress = $"02:00:7f:00:03:{i:x2}", FirmwareVersion = "1.0.0", TypeCode = type, Variant = variant });
            // The restart leaves the app on the home screen with the three devices.
            app.Restart();
            return app;
        }

        // The outlet or switch number <paramref name="index"/> (by caption) of a device, as a group item.
        private static GroupAddItemEntity Member(string device, int index = 0)
        {
            // Single fails on a missing or repeated device name.
            var entity = AppCore.ActiveUser.Devices.Single(d => d.Name == device);
            // Only outlet and switch services count, ordered by caption, so index 1 on the strip
            // is its second outlet by caption. ElementAt throws when the index passes the last
            // one.
            var service = entity.Services.Where(s => s.TypeUUID == Service.Outlet || s.TypeUUID == Service.Switch).OrderBy(s => s.Caption).ElementAt(index);
            // The item targets the service's power-state characteristic, and Single requires
            // exactly one.
            return new GroupAddItemEntity { DeviceUUID = entity.UUID, ServiceUUID = service.UUID, CharacteristicUUID = service.Characteristics.Single(c => c.TypeUUID == Characteristic.PowerState).UUID };
        }

        // A group named "Group" made in the cloud and loaded by the client.
        private static async Task<GroupEntity> GroupAsync(params GroupAddItemEntity[] items)
        {
            var group = await AppCore.ApiClient.Groups.AddGroupAsync(new GroupAddEntity { Name = "Group", Items = items });
            // Read back through the app's client, so the returned entity carries the items that
            // CloudStatesAsync walks.
            return await AppCore.AppClient.Groups.GetGroupAsync(group.UUID);
        }

        // The cloud's power state of each member, in the group's order.
        private static async Task<bool[]> CloudStatesAsync(GroupEntity group)
        {
            var states = new System.Collections.Generic.List<bool>();
            // Awaited one at a time, so the states line up with group.Items.
            foreach (var item in group.Items)
                states.Add(await CloudStateAsync(item.DeviceUUID, item.ServiceUUID));
            return states.ToArray();
        }

        private static async Task<bool> CloudStateAsync(Guid deviceUuid, Guid serviceUuid)
        {
            var device = await AppCore.ApiClient.Devices.GetDeviceAsync(deviceUuid);
            // The cloud value is cast to bool, so a missing or non-bool state throws.
            return (bool)device.Services.Single(s => s.UUID == serviceUuid).Characteristics.Single(c => c.TypeUUID == Characteristic.PowerState).Value;
        }

        // The groups tab of the home screen.
        private static GroupsViewModel Groups(AppFixture app)
        {
            // Tab 1 holds the groups, and the home view model must be on top.
            app.Phone.SwitchTab(1);
            return Top<MainViewModel>(app).GroupsViewModel;
        }

        private static void Refresh(AppFixture app, GroupsViewModel groups)
        {
            groups.RefreshCommand.Execute(null);
            app.Settle();
        }

        // The card of the only group, after a refresh of the groups tab.
        private static GroupModel Card(AppFixture app)
        {
            var groups = Groups(app);
            Refresh(app, groups);
            // Single makes the helper fail unless exactly one group exists.
            return Assert.Single(groups.Data);
        }

        // Refreshes the groups tab and taps its first group.
        private static ViewGroupViewModel OpenGroup(AppFixture app)
        {
            // Card refreshes the tab first, so a group made through the API can be tapped.
            Top<MainViewModel>(app).GroupsViewModel.ItemClickCommand.Execute(Card(app));
            app.Settle();
            return Top<ViewGroupViewModel>(app);
        }

        // Opens the first group and taps one of its features.
        private static T OpenFeature<T>(AppFixture app, string feature)
        {
            var view = OpenGroup(app);
            // Features are matched by their Data against the feature ID constants of
            // ViewToggleableViewModel<GroupEntity>, reached through the Feature alias.
            view.FeatureClickCommand.Execute(view.Features.Single(f => feature.Equals(f.Data)));
            app.Settle();
            return Top<T>(app);
        }

        /// <summary>
        /// IsType requires the exact type, not a derived one.
        /// </summary>
        private static T Top<T>(AppFixture app) => Assert.IsType<T>(app.Phone.Top);

        #endregion
    }
}
