/*
 * Records the current shape of the EF Core model for MainContext. Migration tooling compares this
 * shape against the entity configuration to work out what a new migration must change. BuildModel
 * first declares each entity's columns, key, indexes and table, then declares the relationships
 * between them in a second pass. Users own devices, groups and one settings row. Devices own
 * services, services own characteristics, and groups own items that point at a device, service and
 * characteristic. Every relationship cascades on delete, so removing a user removes everything
 * beneath it.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LorroTro.App.Data.Migrations
{
    /// <summary>
    /// The attribute ties this snapshot to MainContext, so the migrations tooling uses it when
    /// migrations are added or removed for that context.
    /// </summary>
    [DbContext(typeof(MainContext))]
    internal class MainContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// EF Core calls this to rebuild the model. Warnings 612 and 618, which report use of
        /// obsolete members, are silenced around the body.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Stamps the model with the version string of the tooling that generated it; this is
            // metadata and creates no column or table.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

            // Entities are named by full type name as a string, so the snapshot describes the
            // schema without binding to the entity classes. Every property gets an explicit
            // snake_case column name instead of the default, which is the property name.
            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceEntity", b =>
                {
                    // With ValueGeneratedOnAdd, EF Core generates the Guid key itself when a new
                    // device is added without one set.
                    b.Property<Guid>("UUID")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("uuid");

                    b.Property<string>("FirmwareVersion")
                        .HasColumnName("firmware_version");

                    b.Property<bool>("IsOnline")
                        .HasColumnName("is_online");

                    b.Property<string>("MacAddress")
                        .HasColumnName("mac_address");

                    b.Property<string>("Model")
                        .HasColumnName("model");

                    b.Property<string>("Name")
                        .HasColumnName("name");

                    b.Property<string>("Type")
                        .HasColumnName("type");

                    b.Property<int>("UserCount")
                        .HasColumnName("user_count");

                    // Foreign key to the owning user, wired up in the relationship pass below. It
                    // is a non-nullable Guid, so every device must belong to a user.
                    b.Property<Guid>("UserUUID")
                        .HasColumnName("user_uuid");

                    b.Property<string>("Variant")
                        .HasColumnName("variant");

                    b.HasKey("UUID");

                    // EF Core indexes foreign key columns by convention, which is where this index
                    // and the other indexes on the *UUID keys come from.
                    b.HasIndex("UserUUID");

                    // Table names are fixed here with a wp_ prefix rather than taken from the
                    // entity or DbSet names.
                    b.ToTable("wp_device");
                });

            // A characteristic belongs to one service through ServiceUUID and stores Value as a
            // plain string column.
            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceServiceCharacteristicEntity", b =>
                {
                    b.Property<Guid>("UUID")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("uuid");

                    b.Property<string>("CharacteristicName")
                        .HasColumnName("characteristic_name");

                    b.Property<Guid>("ServiceUUID")
                        .HasColumnName("service_uuid");

                    b.Property<Guid>("TypeUUID")
                        .HasColumnName("type_uuid");

                    b.Property<string>("Value")
                        .HasColumnName("value");

                    b.HasKey("UUID");

                    b.HasIndex("ServiceUUID");

                    b.ToTable("wp_device_service_characteristic");
                });

            // A device service sits between a device and its characteristics. DeviceUUID points up
            // to the device, and the characteristics point back at this row.
            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceServiceEntity", b =>
                {
                    b.Property<Guid>("UUID")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("uuid");

                    b.Property<string>("Caption")
                        .HasColumnName("caption");

                    b.Property<Guid>("DeviceUUID")
                        .HasColumnName("device_uuid");

                    b.Property<Guid>("TypeUUID")
                        .HasColumnName("type_uuid");

                    b.HasKey("UUID");

                    b.HasIndex("DeviceUUID");

                    b.ToTable("wp_device_service");
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceSettingsEntity", b =>
                {
                    // There is no ValueGeneratedOnAdd here because the key is also the foreign key
                    // to the device, as set in the one-to-one relationship below. It must
                    // therefore be set to the owning device's UUID before saving rather than
                    // generated.
                    b.Property<Guid>("UUID")
                        .HasColumnName("uuid");

                    b.Property<int>("DisplayColor")
                        .HasColumnName("display_color");

                    b.Property<byte[]>("Image")
                        .HasColumnName("image");

                    b.HasKey("UUID");

                    b.ToTable("wp_device_settings");
                });

            // A group belongs to one user through a required UserUUID, the same pattern as a
            // device.
            modelBuilder.Entity("LorroTro.App.Data.Entities.GroupEntity", b =>
                {
                    b.Property<Guid>("UUID")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("uuid");

                    b.Property<string>("Name")
                        .HasColumnName("name");

                    b.Property<Guid>("UserUUID")
                        .HasColumnName("user_uuid");

                    b.HasKey("UUID");

                    b.HasIndex("UserUUID");

                    b.ToTable("wp_group");
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.GroupItemEntity", b =>
                {
                    b.Property<Guid>("UUID")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("uuid");

                    // A group item holds a separate foreign key for the characteristic, the
                    // service and the device, each with its own index. Nothing in the model
                    // requires the three to refer to the same device.
                    b.Property<Guid>("CharacteristicUUID")
                        .HasColumnName("characteristic_uuid");

                    b.Property<Guid>("DeviceUUID")
                        .HasColumnName("device_uuid");

                    b.Property<Guid>("GroupUUID")
                        .HasColumnName("group_uuid");

                    b.Property<Guid>("ServiceUUID")
                        .HasColumnName("service_uuid");

                    b.HasKey("UUID");

                    b.HasIndex("CharacteristicUUID");

                    b.HasIndex("DeviceUUID");

                    b.HasIndex("GroupUUID");

                    b.HasIndex("ServiceUUID");

                    b.ToTable("wp_group_item");
                });

            // Group settings use the same shared-key pattern as device settings: UUID is both the
            // key and the link to the group.
            modelBuilder.Entity("LorroTro.App.Data.Entities.GroupSettingsEntity", b =>
                {
                    b.Property<Guid>("UUID")
                        .HasColumnName("uuid");

                    b.Property<int>("DisplayColor")
                        .HasColumnName("display_color");

                    b.Property<byte[]>("Image")
                        .HasColumnName("image");

                    b.HasKey("UUID");

                    b.ToTable("wp_group_settings");
                });

            // UserEntity has no foreign keys of its own. It is the root that the device, group and
            // settings tables cascade from.
            modelBuilder.Entity("LorroTro.App.Data.Entities.UserEntity", b =>
                {
                    b.Property<Guid>("UUID")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("uuid");

                    b.Property<string>("Authentication")
                        .HasColumnName("authentication");

                    b.Property<string>("EmailAddress")
                        .HasColumnName("email_address");

                    b.Property<string>("FamilyName")
                        .HasColumnName("family_name");

                    b.Property<string>("GivenName")
                        .HasColumnName("given_name");

                    b.Property<string>("PhoneNumber")
                        .HasColumnName("phone_number");

                    b.Property<string>("Username")
                        .HasColumnName("username");

                    b.HasKey("UUID");

                    b.ToTable("wp_user");
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.UserSettingsEntity", b =>
                {
                    // User settings take the user's UUID as their own key, which allows at most
                    // one settings row per user.
                    b.Property<Guid>("UUID")
                        .HasColumnName("uuid");

                    b.Property<int>("DarkModeStyle")
                        .HasColumnName("dark_mode_style");

                    b.Property<int>("DecimalPlaces")
                        .HasColumnName("decimal_places");

                    b.Property<int>("DefaultDateRange")
                        .HasColumnName("default_date_range");

                    b.Property<bool>("DeveloperOptionsEnabled")
                        .HasColumnName("developer_options_enabled");

                    b.Property<float>("EnergyTariff")
                        .HasColumnName("energy_tariff");

                    b.Property<bool>("UseTwentyFourHourView")
                        .HasColumnName("use_twenty_four_hour_view");

                    b.Property<string>("VariantBlacklist")
                        .HasColumnName("variant_blacklist");

                    b.Property<string>("WifiPassword")
                        .HasColumnName("wifi_password");

                    b.HasKey("UUID");

                    b.ToTable("wp_user_settings");
                });

            // This is the relationship pass. Each call names the navigation on both sides, so
            // "User" on the device and "Devices" on the user describe the same link.
            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceEntity", b =>
                {
                    // Required one-to-many relationship. Deleting a user deletes its devices,
                    // which in turn removes their services, characteristics and settings.
                    b.HasOne("LorroTro.App.Data.Entities.UserEntity", "User")
                        .WithMany("Devices")
                        .HasForeignKey("UserUUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceServiceCharacteristicEntity", b =>
                {
                    // Deleting a service removes its characteristics, and through them any group
                    // items that reference those characteristics.
                    b.HasOne("LorroTro.App.Data.Entities.DeviceServiceEntity", "Service")
                        .WithMany("Characteristics")
                        .HasForeignKey("ServiceUUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceServiceEntity", b =>
                {
                    // Required one-to-many relationship from device to services, exposed as the
                    // Services collection on the device.
                    b.HasOne("LorroTro.App.Data.Entities.DeviceEntity", "Device")
                        .WithMany("Services")
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceSettingsEntity", b =>
                {
                    // One-to-one relationship where the dependent's primary key UUID is the
                    // foreign key, so a settings row shares its device's UUID. Naming
                    // DeviceSettingsEntity in HasForeignKey makes it the dependent side.
                    b.HasOne("LorroTro.App.Data.Entities.DeviceEntity", "Device")
                        .WithOne("Settings")
                        .HasForeignKey("LorroTro.App.Data.Entities.DeviceSettingsEntity", "UUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.GroupEntity", b =>
                {
                    // Deleting a user removes its groups, and the cascade continues to their items
                    // and settings.
                    b.HasOne("LorroTro.App.Data.Entities.UserEntity", "User")
                        .WithMany("Groups")
                        .HasForeignKey("UserUUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.GroupItemEntity", b =>
                {
                    // WithMany() without a name means characteristics, services and devices have
                    // no collection of the group items that point at them. These links can be
                    // navigated only from the item.
                    b.HasOne("LorroTro.App.Data.Entities.DeviceServiceCharacteristicEntity", "Characteristic")
                        .WithMany()
                        .HasForeignKey("CharacteristicUUID")
                        .OnDelete(DeleteBehavior.Cascade);

                    // A device deletion reaches its group items directly through this link and
                    // also through its services and characteristics. Every one of these paths
                    // cascades.
                    b.HasOne("LorroTro.App.Data.Entities.DeviceEntity", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade);

                    // This is the only link on a group item with a back-reference, Items on the
                    // group. Removing a group removes its items.
                    b.HasOne("LorroTro.App.Data.Entities.GroupEntity", "Group")
                        .WithMany("Items")
                        .HasForeignKey("GroupUUID")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("LorroTro.App.Data.Entities.DeviceServiceEntity", "Service")
                        .WithMany()
                        .HasForeignKey("ServiceUUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.GroupSettingsEntity", b =>
                {
                    // Same shared-primary-key one-to-one relationship as device settings, exposed
                    // as Settings on the group.
                    b.HasOne("LorroTro.App.Data.Entities.GroupEntity", "Group")
                        .WithOne("Settings")
                        .HasForeignKey("LorroTro.App.Data.Entities.GroupSettingsEntity", "UUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.UserSettingsEntity", b =>
                {
                    // The user's Settings navigation is a one-to-one relationship keyed on the
                    // shared UUID, so deleting a user deletes its settings row.
                    b.HasOne("LorroTro.App.Data.Entities.UserEntity", "User")
                        .WithOne("Settings")
                        .HasForeignKey("LorroTro.App.Data.Entities.UserSettingsEntity", "UUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
