/*
 * Exercises the client layer against an in-memory cloud and a SQLite database in a fresh temporary
 * folder. SignedUpClientAsync sets the static DataCore and client credentials, migrates the
 * database, replaces LorroTroCloud.Current and registers a user. Devices and groups are then added
 * straight through ClientCore.ApiClient, as another app would, and the tests check that the
 * client's reads merge them into its models and into MainContext. Other tests check input
 * validation, the greeting and picture scaling, which need no signed-in user.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.Api.Cloud;
using LorroTro.Api.Entities;
using LorroTro.Api.Private;
using LorroTro.App.Client;
using LorroTro.App.Client.Operations;
using LorroTro.App.Client.Personalization;
using LorroTro.App.Data;
using LorroTro.App.Data.Schema;
using LorroTro.App.Extended.EventClient;
using Microsoft.EntityFrameworkCore;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace LorroTro.Tests
{
    /// <summary>
    /// The client keeps its API client, event client and app client in statics, and MainContext
    /// reads the static DataCore settings, so these share the MainContext collection.
    /// </summary>
    [Collection("MainContext")]
    public class ClientTests
    {
        /// <summary>
        /// Tests that drop the result call this only for the construction, which sets up the
        /// statics that the client's services read.
        /// </summary>
        private static AppClient NewClient() =>
            new AppClient(new PrivateApiClient("key", "secret"), new ExtendedEventClient("key", "secret"));

        /// <summary>
        /// A fresh cloud and database, and a user registered through the client.
        /// </summary>
        private static async Task<AppClient> SignedUpClientAsync()
        {
            // The platform must be set before any MainContext is made; DataTests shows that an
            // unset platform throws when the connection is opened.
            DataCore.RuntimePlatform = RuntimePlatform.Android;
            // Each call uses a new folder, so every test starts from an empty database.
            DataCore.DatabaseFolder = Directory.CreateTempSubdirectory().FullName;
            using (var context = new MainContext())
            {
                context.Database.Migrate();
            }
            // A new cloud per call keeps devices, groups and mail from other tests out.
            LorroTroCloud.Current = new LorroTroCloud();
            ClientCore.LorroTroClientId = "app";
            ClientCore.LorroTroClientSecret = "app-secret";
            var client = NewClient();
            var verification = await client.Accounts.StartRegistrationAsync("ann@example.com");
            // The verification mail is the newest one in the outbox, and its code completes the
            // registration.
            var code = LorroTroCloud.Current.Outbox.Last().Code;
            await client.Accounts.CompleteRegistrationAsync(code, "ann@example.com", "Secret12!", verification.VerificationUUID);
            return client;
        }

        /// <summary>
        /// The name takes the MAC from its ninth character on, so "AABBCCDDEE01" gives
        /// "LORROTRO-MINI-EE01".
        /// </summary>
        private static Task<DeviceEntity> AddCloudDeviceAsync(string mac) =>
            ClientCore.ApiClient.Devices.AddDeviceAsync(new DeviceAddEntity { Name = "LORROTRO-MINI-" + mac.Substring(8), MacAddress = mac, FirmwareVersion = "1.0.0", TypeCode = 0 });

        [Fact]
        public void PasswordScoreCountsLengthAndCharacterClasses()
        {
            var users = new UserOperations();

            // Pins the exact scores for a short mixed password and a longer lowercase one.
            Assert.Equal(66, users.CalculatePasswordSecurityScore("Abc12!"));
            Assert.Equal(70, users.CalculatePasswordSecurityScore("abcdefghij"));
        }

        [Fact]
        public void EmailCodeAndNameChecks()
        {
            var users = new UserOperations();

            // An address without "@" and a blank string fail, a code with a letter fails, and a
            // whitespace-only name fails.
            Assert.True(users.IsEmailAddressValid("ann@example.com"));
            Assert.False(users.IsEmailAddressValid("ann.example.com"));
            Assert.False(users.IsEmailAddressValid(" "));
            Assert.True(users.IsVerificationCodeValid("123456"));
            Assert.False(users.IsVerificationCodeValid("12345a"));
            Assert.True(users.IsNameValid("Ann"));
            Assert.False(users.IsNameValid("  "));
        }

        [Fact]
        public void GreetingFollowsTheHour()
        {
            NewClient();
            var hour = DateTime.Now.Hour;
            // The expected text follows the bands before 12, before 17 and from 17 on.
            var expected = hour < 12 ? "Good morning" : hour < 17 ? "Good afternoon" : "Good evening";

            Assert.Equal(expected, new PersonalizationService().GetGreeting(true));
        }

        [Fact]
        public async Task DeviceListFromTheCloudIsMergedIntoTheDatabase()
        {
            var client = await SignedUpClientAsync();
            var kept = await AddCloudDeviceAsync("AABBCCDDEE01");
            var gone = await AddCloudDeviceAsync("AABBCCDDEE02");
            // Both devices reach the client before one is removed.
            Assert.Equal(2, (await client.Devices.GetDevicesAsync()).Length);

            // The delete goes straight to the cloud, so the client learns of it only on its next
            // GetDevicesAsync, which must also remove the row from the database.
            await ClientCore.ApiClient.Devices.DeleteDeviceAsync(gone.UUID);
            var devices = await client.Devices.GetDevicesAsync();

            Assert.Equal(kept.UUID, devices.Single().UUID);
            using (var context = new MainContext())
            {
                Assert.Equal(kept.UUID, context.Devices.Single().UUID);
                // The merge stores the characteristics under the device's services, not only the
                // device row.
                Assert.NotEmpty(context.DeviceServiceCharacteristics.Where(c => c.Service.DeviceUUID == kept.UUID));
            }
        }

        [Fact]
        public async Task EventsReachTheUserWhoSignsInAfterALogout()
        {
            var client = await SignedUpClientAsync();
            // Logging out and registering a second user on the same client checks that event
            // delivery follows the new sign-in.
            await client.Accounts.LogoutAsync();
            var verification = await client.Accounts.StartRegistrationAsync("bob@example.com");
            await client.Accounts.CompleteRegistrationAsync(LorroTroCloud.Current.Outbox.Last().Code, "bob@example.com", "Secret12!", verification.VerificationUUID);
            var device = await AddCloudDeviceAsync("AABBCCDDEE05");
            var local = (await client.Devices.GetDevicesAsync()).Single();

            // The state is flipped against the local model and read again straight after, with no
            // wait, so the event has to be applied by the time SetOnline returns.
            LorroTroCloud.Current.SetOnline(device.UUID, !local.IsOnline);

            Assert.Equal(!device.IsOnline, local.IsOnline);
        }

        [Fact]
        public async Task LargeWebPictureWithoutAnExtensionIsScaledDown()
        {
            NewClient();
            // The file has no extension, so the loader has to work out the format from the bytes
            // alone.
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "picture");
            using (var picture = new Image<Rgba32>(2160, 100))
            {
                picture.SaveAsPng(file);
            }

            var bytes = await new PersonalizationService().LoadPictureFromWebAsync(new Uri(file));

            // The 2160-pixel-wide picture must come back 1080 wide.
            Assert.Equal(1080, Image.Identify(bytes).Width);
        }

        [Fact]
        public async Task GroupFromTheCloudIsMergedAndDeletedLocally()
        {
            var client = await SignedUpClientAsync();
            var device = await AddCloudDeviceAsync("AABBCCDDEE03");
            await client.Devices.GetDevicesAsync();
            // The group item points at the service holding a power state characteristic, and at
            // that characteristic itself.
            var service = device.Services.First(s => s.Characteristics.Any(c => c.TypeUUID == DeviceFramework.Characteristic.PowerState));
            var item = new GroupAddItemEntity { DeviceUUID = device.UUID, ServiceUUID = service.UUID, CharacteristicUUID = service.Characteristics.First(c => c.TypeUUID == DeviceFramework.Characteristic.PowerState).UUID };
            await ClientCore.ApiClient.Groups.AddGroupAsync(new GroupAddEntity { Name = "Lounge", Items = new[] { item } });

            var group = (await client.Groups.GetGroupsAsync()).Single();
            // Reading the groups must resolve each item's device to the local model.
            Assert.Equal(device.UUID, group.Items.First().Device.UUID);
            using (var context = new MainContext())
            {
                Assert.Equal("Lounge", context.Groups.Single().Name);
                Assert.Equal(group.Items.Count, context.GroupItems.Count());
            }

            // Deleting must clear both the in-memory groups of the active user and the group and
            // item rows.
            await client.Groups.DeleteGroupAsync(group);

            Assert.Empty(client.ActiveUser.Groups);
            using (var context = new MainContext())
            {
                Assert.Empty(context.Groups);
                Assert.Empty(context.GroupItems);
            }
        }
    }
}
