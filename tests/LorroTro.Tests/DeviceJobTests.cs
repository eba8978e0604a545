/*
 * Drives the device screens end to end through an AppFixture. Each test calls HomeAsync, which
 * signs a user up, adds two devices through the API client and restarts the app on the home
 * screen. The test then runs commands on the view models the fixture's phone shows, mostly calling
 * Settle before reading an outcome and Answer to reply to the sheet, prompt or alert a command
 * raises. Results are checked on the view models, in the text written to app.Output, and in the
 * stored rows or the cloud as read back through MainContext or an API client. OtherClientAsync and
 * LorroTroCloud.Current cause changes from outside this phone.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LorroTro.Api.Authentication;
using LorroTro.Api.Cloud;
using LorroTro.Api.Entities;
using LorroTro.Api.Private;
using LorroTro.App.Core;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Services;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Data;
using LorroTro.App.Data.Schema;
using LorroTro.ConsoleHost;
using Microsoft.EntityFrameworkCore;
using MvvmCross;
using Xunit;

namespace LorroTro.Tests
{
    /// <summary>The devices tab, a device's card, detail, settings and about screens, and live updates on them.</summary>
    public class DeviceJobTests
    {
        /// <summary>
        /// HomeAsync signs up with these and OtherClientAsync logs in with them, so both clients
        /// reach the same account.
        /// </summary>
        private const string Email = "eve@example.com", Password = "Secret-Pass-1";

        #region Jobs

        [Fact]
        public async Task DevicesTabRefreshDropsADeviceRemovedInTheCloud()
        {
            using var app = await HomeAsync();
            var devices = Home(app).DevicesViewModel;
            // Ordering the names descending turns the check into Strip, Lamp, whatever order the
            // tab lists them in.
            Assert.Equal(new[] { "Strip", "Lamp" }, devices.Data.Select(d => d.Name).OrderByDescending(n => n));

            // The deletion goes through a second signed-in client, so this app learns of it only
            // from the cloud, and the refresh must then drop the card.
            await (await OtherClientAsync()).Devices.DeleteDeviceAsync(Device(devices, "Strip").Entity.UUID);
            devices.RefreshCommand.Execute(null);
            app.Settle();

            Assert.Equal("Lamp", Assert.Single(devices.Data).Name);
            // The stored count shows the refresh also removed the deleted device from the local
            // database, not only from the list.
            Assert.Equal(1, await CountStoredDevicesAsync());
        }

        [Fact]
        public async Task CardSwitchesItsOutletOrAsksWhichOneOnAStrip()
        {
            using var app = await HomeAsync();
            var devices = Home(app).DevicesViewModel;
            var lamp = Device(devices, "Lamp");
            var strip = Device(devices, "Strip");

            // Lamp's card switches straight away, while the strip's card asks which outlet to
            // switch and Answer picks option 2.
            lamp.ToggleCommand.Execute(null);
            app.Settle();
            strip.ToggleCommand.Execute(null);
            app.Answer("2");

            Assert.True(lamp.ToggleState);
            Assert.Contains("[snackbar] Lamp turned on", app.Output.ToString());
            // Rather than assume which caption option 2 names, the test reads the strip back from
            // the cloud and finds the one captioned service with a characteristic now true. Single
            // also fails if more than one came on.
            var cloud = await AppCore.ApiClient.Devices.GetDeviceAsync(strip.Entity.UUID);
            var on = cloud.Services.Where(s => s.Caption != null && s.Characteristics.Any(c => Equals(c.Value, true))).Select(s => s.Caption).Single();
            Assert.Contains($"[snackbar] {on} turned on", app.Output.ToString());
        }

        [Fact]
        public async Task DetailRenamesDeviceAndOutletSwitchesBeepAndDeletes()
        {
            using var app = await HomeAsync();
            var strip = Open(app, "Strip");
            // Renaming prompts for a name, and tapping an outlet prompts for its caption. Both are
            // checked right after the answers, with no Settle.
            strip.RenameClickCommand.Execute(null);
            app.Answer("Desk strip");
            strip.SubToggleableClickCommand.Execute(strip.SubToggleables[0]);
            app.Answer("Monitor");
            Assert.Equal(("Desk strip", "Monitor"), (strip.Title, strip.SubToggleables[0].Title));
            // Goes back to the home screen, because Open taps a card on the devices tab.
            app.Phone.Back();
            app.Settle();

            var lamp = Open(app, "Lamp");
            // Lamp's last sub-item is its beep setting, which switches like an outlet and must
            // read off after one toggle.
            var beep = Assert.IsType<ToggleBeepServiceModel>(lamp.SubToggleables.Last());
            beep.ToggleCommand.Execute(null);
            app.Settle();
            Assert.False(beep.ToggleState);
            // The first Answer confirms the deletion. The second is needed because the cloud's own
            // deletion event raises an alert on this phone as well.
            lamp.DeleteButtonClickCommand.Execute(null);
            app.Answer();
            app.Answer(); // the cloud's deletion event reaches this phone too

            Assert.Equal("Desk strip", Assert.Single(Home(app).DevicesViewModel.Data).Name);
            Assert.Equal(1, await CountStoredDevicesAsync());
            // Only the strip remains in the cloud, and its renamed outlet is found by the service
            // UUID taken from the detail screen.
            var cloud = await AppCore.ApiClient.Devices.ListDevicesAsync();
            Assert.Equal("Monitor", Assert.Single(cloud).Services.Single(s => s.UUID == strip.SubToggleables[0].Service.UUID).Caption);
        }

        [Fact]
        public async Task ColourChosenInSettingsIsKeptAcrossARestart()
        {
            using var app = await HomeAsync();
            // Settings row 0 opens the edit screen, whose only row is the colour picker.
            var colour = Assert.IsType<SelectDeviceColorModel>(Assert.Single(Assert.IsType<EditDeviceSettingsViewModel>(Setting(app, 0)).Data));
            colour.DisplayColor = Color.Red;
            app.Settle();

            // The restart shows the colour was persisted, not just held by the open view model.
            app.Restart();

            Assert.Equal(Color.Red, Open(app, "Lamp").AccentingColor);
        }

        [Fact]
        public async Task AboutThisDeviceCopiesTheTappedValue()
        {
            using var app = await HomeAsync();
            var about = Assert.IsType<AboutDeviceViewModel>(Setting(app, 1));

            // Row 3 holds the MAC address. HomeAsync claimed Lamp with 02007F000301, the row shows
            // it as 02:00:7F:00:03:01, and that text is what lands on the clipboard.
            about.ItemClickCommand.Execute(about.Data[3]);

            // Skipping the first row leaves the three value rows in their shown order.
            Assert.Equal(new[] { "LORROTRO2", "1.0.0", "02:00:7F:00:03:01" }, about.Data.Skip(1).Select(i => i.Value));
            // The clipboard service is resolved from the MvvmCross container and cast to the
            // console implementation, so the test can read what was copied.
            Assert.Equal("02:00:7F:00:03:01", ((ConsoleClipboardService)Mvx.IoCProvider.Resolve<IClipboardService>()).Text);
            Assert.Contains("[toast] Copied to clipboard.", app.Output.ToString());
        }

        [Fact]
        public async Task ChangesMadeInTheCloudReachOpenScreens()
        {
            using var app = await HomeAsync();
            var card = Device(Home(app).DevicesViewModel, "Lamp");
            var lamp = Open(app, "Lamp");
            var other = await OtherClientAsync();

            // Each change is asserted with no Settle after the other client's call, so the open
            // detail screen and the card must already show it when that call returns.
            await other.Devices.ControlDeviceServiceAsync(card.Entity.UUID, lamp.SubToggleables[0].Service.UUID, true);
            Assert.True(lamp.SubToggleables[0].ToggleState);
            Assert.True(card.ToggleState);
            // Setting Lamp offline directly on LorroTroCloud.Current must grey the card's toggle
            // colour.
            LorroTroCloud.Current.SetOnline(card.Entity.UUID, false);
            Assert.Equal(Color.Grey, card.ToggleStateColor);
            // Deleting the device while its screen is open raises an alert. Answering it leaves
            // the home tab with only the strip.
            await other.Devices.DeleteDeviceAsync(card.Entity.UUID);
            Assert.Contains("[alert] Device deleted", app.Output.ToString());
            app.Answer();

            Assert.Equal("Strip", Assert.Single(Home(app).DevicesViewModel.Data).Name);
        }

        #endregion

        #region Rules

        [Fact]
        public async Task PictureComesFromAFileOrAWebLinkAndAnUnreadableImageIsRefused()
        {
            using var app = await HomeAsync();
            var lamp = Open(app, "Lamp");
            // The same bytes feed the file route, through lamp.png in the fixture's folder, and
            // the web route, through the loopback server.
            var png = LorroTro.App.Client.Properties.Resources.ImageLorroTroMini;
            var file = Path.Combine(app.Folder, "lamp.png");
            File.WriteAllBytes(file, png);
            using var web = Serve(png);

            // Action 2 takes a file path and action 3 a web link. The file route is checked only
            // by its first byte, while the web route must store the downloaded bytes unchanged.
            Picture(app, lamp, "2", file);
            Assert.Equal(0xFF, lamp.Image[0]);
            Picture(app, lamp, "3", web.Prefixes.Single() + "lamp.png");
            Assert.Equal(png, lamp.Image);
            // The server sends broken.png as plain text, so it cannot be decoded, and an ftp link
            // is not http(s). Each one must be refused with its own snackbar.
            Picture(app, lamp, "3", web.Prefixes.Single() + "broken.png");
            Picture(app, lamp, "3", "ftp://example.com/lamp.gif");

            Assert.Contains("[snackbar] This image can't be used.", app.Output.ToString());
            Assert.Contains("[snackbar] Enter a valid http(s) link", app.Output.ToString());
            // The stored image is still the last accepted one, so neither refusal overwrote it.
            Assert.Equal(png, (await StoredSettingsAsync()).Single(s => s.UUID == lamp.Entity.UUID).Image);
        }

        [Fact]
        public async Task PictureThatCannotBeSavedIsPutBack()
        {
            using var app = await HomeAsync();
            var lamp = Open(app, "Lamp");
            var before = lamp.Image;

            // With the database folder gone the save fails.
            DataCore.DatabaseFolder = Path.Combine(app.Folder, "gone");
            lamp.OnImageChosen(LorroTro.App.Client.Properties.Resources.ImageLorroTroMini);
            app.Settle();
            // Set back before the assertions, so anything after this line uses the working folder
            // again.
            DataCore.DatabaseFolder = app.Folder;

            // The failed save must put back the picture shown before and report the generic error
            // text.
            Assert.Equal(before, lamp.Image);
            Assert.Contains("[snackbar] " + App.Core.Properties.Resources.ErrorUnknown, app.Output.ToString());
        }

        [Fact]
        public async Task OfflineDeviceIsNotSwitchedFromItsCard()
        {
            using var app = await HomeAsync();
            var lamp = Device(Home(app).DevicesViewModel, "Lamp");
            // Lamp is marked offline before the tap, so the card must refuse the toggle. The
            // missing analytics toggle line shows that no toggle was logged.
            LorroTroCloud.Current.SetOnline(lamp.Entity.UUID, false);

            lamp.ToggleCommand.Execute(null);
            app.Settle();

            Assert.Contains("[snackbar] Lamp is offline", app.Output.ToString());
            Assert.DoesNotContain("[analytics] toggle", app.Output.ToString());
        }

        [Fact]
        public void OnlineDeviceWithoutOutletsReadsOff()
        {
            using var app = new AppFixture();

            // An online entity with no services has no outlet that could be on, so its state reads
            // off.
            Assert.False(new DeviceModel(new App.Data.Entities.DeviceEntity { IsOnline = true }).ToggleState);
        }

        #endregion

        #region Helpers

        // A signed-up user with a plug onboarded with a setup token (Lamp) and a power strip added by MAC, started on the home screen.
        private static async Task<AppFixture> HomeAsync()
        {
            var app = new AppFixture();
            app.Start();
            await app.SignUpAsync(Email, Password);
            // Lamp joins through a setup token that is claimed on the cloud side with a bare MAC
            // and a firmware version. The claim's Value is what EditDeviceAsync then names.
            var token = await AppCore.ApiClient.Devices.AddDeviceSetupTokenAsync();
            var lamp = LorroTroCloud.Current.ClaimSetupToken(token.Token, "02007F000301", "1.0.0").Value;
            await AppCore.ApiClient.Devices.EditDeviceAsync(lamp, new DeviceEditEntity { Name = "Lamp" });
            // The strip is added directly by MAC, with no setup token.
            await AppCore.ApiClient.Devices.AddDeviceAsync(new DeviceAddEntity { Name = "Strip", MacAddress = "02:00:7f:00:03:02", FirmwareVersion = "1.0.0", TypeCode = 0x01 });
            // Both devices were added through the API rather than the app's screens. The restart
            // starts the app afresh on the home screen that the tests begin from.
            app.Restart();
            return app;
        }

        // The same account signed in on another phone.
        private static async Task<PrivateApiClient> OtherClientAsync()
        {
            // A separate client with its own login, so changes made through it reach this app only
            // through the cloud.
            var client = new PrivateApiClient("key", "secret");
            client.Authentication = await client.Account.LoginWithPasswordAsync("other", "secret", Email, Password);
            return client;
        }

        /// <summary>
        /// Fails the test unless the phone's top screen is the home view model.
        /// </summary>
        private static MainViewModel Home(AppFixture app) => Assert.IsType<MainViewModel>(app.Phone.Top);

        /// <summary>
        /// Single makes a missing or repeated name fail the test.
        /// </summary>
        private static DeviceModel Device(DevicesViewModel devices, string name) => devices.Data.Single(d => d.Name == name);

        // Taps the device's card.
        private static ViewDeviceViewModel Open(AppFixture app, string name)
        {
            var devices = Home(app).DevicesViewModel;
            // Settle lets the navigation finish before the top screen is checked.
            devices.ItemClickCommand.Execute(Device(devices, name));
            app.Settle();
            return Assert.IsType<ViewDeviceViewModel>(app.Phone.Top);
        }

        // Opens Lamp's settings and taps row N.
        private static object Setting(AppFixture app, int row)
        {
            // Always goes through Lamp, then taps the given settings row and returns whichever
            // screen that opened.
            Open(app, "Lamp").SettingsClickCommand.Execute(null);
            var settings = Assert.IsType<DeviceSettingsViewModel>(app.Phone.Top);
            settings.ItemClickCommand.Execute(settings.Data[row]);
            return app.Phone.Top;
        }

        // Taps the picture, picks action N of the sheet and answers its chooser or prompt.
        private static void Picture(AppFixture app, ViewDeviceViewModel device, string action, string answer)
        {
            device.ImageClickCommand.Execute(null);
            app.Answer(action);
            app.Answer(answer);
        }

        private static async Task<int> CountStoredDevicesAsync()
        {
            // A fresh context for each read, disposed once the query ends.
            using var context = new MainContext();
            return await context.Devices.CountAsync();
        }

        private static async Task<LorroTro.App.Data.Entities.DeviceSettingsEntity[]> StoredSettingsAsync()
        {
            // Like the count above, this reads the stored settings through a context of its own.
            using var context = new MainContext();
            return await context.DeviceSettings.ToArrayAsync();
        }

        // A web server on loopback answering *.png: lamp.png with the image, anything else with text.
        private static HttpListener Serve(byte[] png)
        {
            // Binding a TcpListener to port 0 lets the system pick a free loopback port, which is
            // released again and given to the HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The serving loop runs in the background for as long as the listener listens. Its
            // task is discarded, and the caller's using on the returned listener stops it at the
            // end of the test.
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    // Only /lamp.png gets the image. Any other path gets plain text, which is what
                    // makes broken.png unreadable.
                    var body = context.Request.Url.AbsolutePath == "/lamp.png" ? png : System.Text.Encoding.ASCII.GetBytes("not an image");
                    await context.Response.OutputStream.WriteAsync(body);
                    // Closing the response ends each request, so the client receives the whole
                    // body.
                    context.Response.Close();
                }
            });
            return listener;
        }

        #endregion
    }
}
