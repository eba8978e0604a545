using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorroTro.Api.Cloud;
using LorroTro.App.Core;
using LorroTro.ConsoleHost;
using Microsoft.Data.Sqlite;

// The app keeps its clients, services and container in statics, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LorroTro.Tests
{
    /// <summary>
    /// The app as the console host starts it: the host's platform services, a fresh in-memory
    /// cloud, a database in a temporary folder, and what the phone prints kept in <see cref="Output"/>.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public AppFixture()
        {
            Folder = Directory.CreateTempSubdirectory("lorrotro-").FullName;
            Phone.Out = Output;
            World = new World(null);
            Phone = Phone.Setup(Folder, World.Network, World.Onboarding);
        }

        public string Folder { get; }

        public StringWriter Output { get; } = new StringWriter();

        public Phone Phone { get; private set; }

        public World World { get; }

        /// <summary>Runs the app start and waits until the first screen has settled.</summary>
        public void Start()
        {
            Phone.StartAsync().GetAwaiter().GetResult();
            Settle();
        }

        /// <summary>Starts the app again on the same database and cloud, as a new process would.</summary>
        public void Restart()
        {
            Stop();
            Phone = Phone.Setup(Folder, World.Network, World.Onboarding);
            Start();
        }

        /// <summary>Waits for background work to settle.</summary>
        public void Settle(double seconds = 10) => Phone.Settle(seconds, 500);

        /// <summary>Taps a button (runs its command) and waits for it to settle.</summary>
        public void Tap(System.Windows.Input.ICommand command)
        {
            command.Execute(null);
            Settle();
        }

        /// <summary>Answers the dialog that waits with <paramref name="line"/>, as typed at the console.</summary>
        public void Answer(string line = "ok")
        {
            Settle();
            Xunit.Assert.True(Phone.Answer(line));
            Settle();
        }

        /// <summary>Registers an account in the cloud through the client, which stores the signed-in user.</summary>
        public async Task SignUpAsync(string email, string password)
        {
            var verification = await AppCore.AppClient.Accounts.StartRegistrationAsync(email);
            var code = LorroTroCloud.Current.Outbox.Last(m => m.To == email).Code;
            await AppCore.AppClient.Accounts.CompleteRegistrationAsync(code, email, password, verification.VerificationUUID);
        }

        // Stops the Wi-Fi scanner; a scan in flight turns its timer back on when it ends
        // (before ScanComplete), so the timer is disposed only after that.
        private static void Stop()
        {
            var scanner = AppCore.NetworkService;
            if (scanner == null)
                return;
            var idle = new ManualResetEventSlim(true);
            scanner.ScanBegun += (s, e) => idle.Reset();
            scanner.ScanComplete += (s, e) => idle.Set();
            if (!scanner.ScanCountdownTimer.Enabled)
                idle.Reset();
            scanner.ScanCountdownTimer.Enabled = false;
            Thread.Sleep(50);
            idle.Wait(3000);
            scanner.ScanCountdownTimer.Dispose();
            AppCore.NetworkService = null;
        }

        public void Dispose()
        {
            Stop();
            World.Dispose();
            SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }
}
