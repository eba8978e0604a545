/*
 * Checks MainContext against SQLite in a temporary folder, and one settings parser. The first test
 * builds a full user graph in memory, migrates a new database, saves the graph, and reads it back
 * in a second context. The static DataCore settings pick the platform and folder, so they are set
 * before each context is made.
 */
using System;
using System.IO;
using System.Linq;
using LorroTro.App.Data;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace LorroTro.Tests
{
    /// <summary>
    /// MainContext reads the static DataCore settings, so tests that use it share this collection.
    /// </summary>
    [Collection("MainContext")]
    public class DataTests
    {
        [Fact]
        public void FreshDatabaseMigratesAndReadsBackTheUserGraph()
        {
            DataCore.RuntimePlatform = RuntimePlatform.Android;
            DataCore.DatabaseFolder = Directory.CreateTempSubdirectory().FullName;
            // The graph is wired on both sides, through navigation properties and collection adds,
            // so a single Add of the user saves every entity reachable from it.
            var user = new UserEntity { UUID = Guid.NewGuid(), Username = "ada" };
            user.Settings.DecimalPlaces = 2;
            var device = new DeviceEntity { UUID = Guid.NewGuid(), User = user };
            var service = new DeviceServiceEntity { UUID = Guid.NewGuid(), Device = device };
            var characteristic = new DeviceServiceCharacteristicEntity { UUID = Guid.NewGuid(), Service = service };
            var group = new GroupEntity { UUID = Guid.NewGuid(), Name = "Lounge", User = user };
            device.Services.Add(service);
            service.Characteristics.Add(characteristic);
            user.Devices.Add(device);
            user.Groups.Add(group);
            group.Items.Add(new GroupItemEntity { UUID = Guid.NewGuid(), Group = group, Device = device, Service = service, Characteristic = characteristic });

            using (var context = new MainContext())
            {
                context.Database.Migrate();
                // A new database gets exactly two migrations, and the model must not differ from
                // the last one.
                Assert.Equal(2, context.Database.GetAppliedMigrations().Count());
                Assert.False(context.Database.HasPendingModelChanges());
                context.Users.Add(user);
                context.SaveChanges();
            }

            // A second context makes the reads come from the database, not from entities the first
            // context still tracks.
            using (var context = new MainContext())
            {
                // Each path is included on its own, so devices, services, characteristics, group
                // items and all their settings are loaded in one query.
                var read = context.Users
                    .Include(u => u.Devices).ThenInclude(d => d.Settings)
                    .Include(u => u.Devices).ThenInclude(d => d.Services).ThenInclude(s => s.Characteristics)
                    .Include(u => u.Groups).ThenInclude(g => g.Settings)
                    .Include(u => u.Groups).ThenInclude(g => g.Items).ThenInclude(i => i.Device)
                    .Include(u => u.Groups).ThenInclude(g => g.Items).ThenInclude(i => i.Service)
                    .Include(u => u.Groups).ThenInclude(g => g.Items).ThenInclude(i => i.Characteristic)
                    .Include(u => u.Settings)
                    .Single(u => u.UUID != Guid.Empty);

                Assert.Equal(2, read.Settings.DecimalPlaces);
                Assert.Equal(characteristic.UUID, read.Devices.Single().Services.Single().Characteristics.Single().UUID);
                var item = read.Groups.Single().Items.Single();
                Assert.Equal(service.UUID, item.Service.UUID);
                Assert.Equal(characteristic.UUID, item.Characteristic.UUID);
                // Group settings were never set, so the read value is their default.
                Assert.Equal(Color.Blue, read.Groups.Single().Settings.DisplayColor);
            }

            // Pooled connections keep the database file open, so the pools are cleared before the
            // folder can be deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(DataCore.DatabaseFolder, true);
        }

        [Fact]
        public void UnsetRuntimePlatformThrows()
        {
            // With the default platform, opening the connection throws ArgumentException.
            DataCore.RuntimePlatform = default;
            using (var context = new MainContext())
                Assert.Throws<ArgumentException>(() => context.Database.GetDbConnection());
        }

        [Fact]
        public void VariantBlacklistYieldsLowercaseCodes()
        {
            var settings = new UserSettingsEntity { VariantBlacklist = "0001ABCD, 00020000;x" };
            // Entries split at commas and semicolons come back trimmed and lowercased, and "x" is
            // left out; a null setting gives an empty sequence, not null.
            Assert.Equal(new[] { "0001abcd", "00020000" }, settings.ConstructVariantBlacklist());
            settings.VariantBlacklist = null;
            Assert.Empty(settings.ConstructVariantBlacklist());
        }
    }
}
