/*
 * Exposes the app's entity sets over one SQLite file named wp_main.db and picks that file's
 * location from the static DataCore settings whenever a context is configured. RuntimePlatform
 * must be Android or iOS, and a non-null DatabaseFolder replaces the platform folder. LockAsync
 * hands out a lock shared by all contexts, released by disposing the returned value.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Data
{
    public class MainContext : DbContext
    {
        /// <summary>
        /// A count and maximum of 1 let one holder through at a time, and being static, every
        /// context instance shares it.
        /// </summary>
        private static readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public DbSet<DeviceServiceCharacteristicEntity> DeviceServiceCharacteristics { get; set; }

        public DbSet<DeviceServiceEntity> DeviceServices { get; set; }

        public DbSet<DeviceSettingsEntity> DeviceSettings { get; set; }

        public DbSet<DeviceEntity> Devices { get; set; }

        public DbSet<GroupItemEntity> GroupItems { get; set; }

        public DbSet<GroupSettingsEntity> GroupSettings { get; set; }

        public DbSet<GroupEntity> Groups { get; set; }

        public DbSet<UserSettingsEntity> UserSettings { get; set; }

        public DbSet<UserEntity> Users { get; set; }

        /// <summary>
        /// Dispose the returned value exactly once, for example with a using block; a second
        /// release while the count is already 1 throws SemaphoreFullException.
        /// </summary>
        public static async Task<IDisposable> LockAsync()
        {
            await _lock
                .WaitAsync()
                .ConfigureAwait(false);

            return new LockDisposable();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            var path = default(string);

            var fileName = "wp_main.db";

            switch (DataCore.RuntimePlatform)
            {
                case RuntimePlatform.Android:
                    {
                        path = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                            fileName);

                        break;
                    }

                case RuntimePlatform.iOS:
                    {
                        // Sets up the native SQLite provider on iOS before the connection is
                        // configured; the Android branch does not make this call.
                        SQLitePCL.Batteries_V2.Init();

                        // Steps up from Documents into the sibling Library folder, giving
                        // .../Documents/../Library/wp_main.db.
                        path = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                            "..",
                            "Library",
                            fileName);

                        break;
                    }

                default:
                    {
                        // Thrown for any platform value other than Android and iOS, including an
                        // unset value.
                        throw new ArgumentException("DataCore.RuntimePlatform has not been configured.");
                    }
            }

            // This override only applies after the switch has accepted the platform, so
            // RuntimePlatform must still be set.
            if (DataCore.DatabaseFolder != null)
                path = Path.Combine(DataCore.DatabaseFolder, fileName);

            optionsBuilder.UseSqlite($"Filename={path}");
        }

        public struct LockDisposable : IDisposable
        {
            public void Dispose()
            {
                _lock.Release();
            }
        }
    }
}
