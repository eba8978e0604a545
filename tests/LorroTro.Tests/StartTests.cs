/*
 * Checks the app's first screen: a fresh start shows only sign-in, and a restart after sign-up and
 * adding a device shows only the main view with both tabs loaded.
 */
using System.Linq;
using System.Threading.Tasks;
using LorroTro.Api.Entities;
using LorroTro.App.Core;
using LorroTro.App.Core.ViewModels;
using Xunit;

namespace LorroTro.Tests
{
    public class StartTests
    {
        [Fact]
        public void FreshDatabaseShowsSignIn()
        {
            using var app = new AppFixture();

            app.Start();

            // Assert.Single also fails if any other view sits above sign-in.
            Assert.IsType<LoginViewModel>(Assert.Single(app.Phone.Stack));
        }

        [Fact]
        public async Task StoredUserShowsHomeWithTabsLoaded()
        {
            using var app = new AppFixture();
            app.Start();
            await app.SignUpAsync("ann@example.com", "Secret-Pass-1");
            // Added before restarting, so the restarted app must fetch it to list it.
            await AppCore.ApiClient.Devices.AddDeviceAsync(new DeviceAddEntity { Name = "Lamp", MacAddress = "02:00:7f:00:00:63", FirmwareVersion = "1.0.0", TypeCode = 0x01 });

            app.Restart();

            var main = Assert.IsType<MainViewModel>(Assert.Single(app.Phone.Stack));
            Assert.Equal("Lamp", Assert.Single(main.DevicesViewModel.Data).Name);
            Assert.Empty(main.GroupsViewModel.Data);
            Assert.False(main.DevicesViewModel.ShowLoading);
            // No snackbar marker may appear in the captured output.
            Assert.DoesNotContain("[snackbar]", app.Output.ToString());
        }
    }
}
