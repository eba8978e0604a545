using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using LorroTro.App.Data;

namespace LorroTro.App.Core.Migrations
{
    [DbContext(typeof(MainContext))]
    [Migration("20190821111126_AddUserSettingsEntityDecimalPlaces")]
    public partial class AddUserSettingsEntityDecimalPlaces : Migration
    {
        /// <summary>
        /// Target model after this migration; EF Core compares it with the next model to work out
        /// the next migration's operations, so it must match the schema this migration produces.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

            // Every property maps to an explicit snake_case column name; renaming a C# property
            // without keeping its column name makes the next migration rename or drop the column.
            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceEntity", b =>
                {
                    // Key generated on add: a new entity left with an empty Guid gets one assigned
                    // by EF Core.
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

                    b.Property<Guid>("UserUUID")
                        .HasColumnName("user_uuid");

                    b.Property<string>("Variant")
                        .HasColumnName("variant");

                    b.HasKey("UUID");

                    // Index on the foreign key that ties each device to its owning user.
                    b.HasIndex("UserUUID");

                    b.ToTable("wp_device");
                });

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

            // Settings tables have no generated key: UUID is both primary key and foreign key to
            // the owner, so a settings row shares its owner's UUID.
            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceSettingsEntity", b =>
                {
                    b.Property<Guid>("UUID")
                        .HasColumnName("uuid");

                    b.Property<int>("DisplayColor")
                        .HasColumnName("display_color");

                    // Image is stored inline as a blob in the row.
                    b.Property<byte[]>("Image")
                        .HasColumnName("image");

                    b.HasKey("UUID");

                    b.ToTable("wp_device_settings");
                });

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

            // A group item names a device, service and characteristic as well as its group; each
            // has its own index and foreign key.
            modelBuilder.Entity("LorroTro.App.Data.Entities.GroupItemEntity", b =>
                {
                    b.Property<Guid>("UUID")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("uuid");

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
                    b.Property<Guid>("UUID")
                        .HasColumnName("uuid");

                    b.Property<int>("DarkModeStyle")
                        .HasColumnName("dark_mode_style");

                    // Column added by this migration; existing rows read 0 here.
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

                    // Stored as a single string column; any list structure is up to the code that
                    // reads and writes it.
                    b.Property<string>("VariantBlacklist")
                        .HasColumnName("variant_blacklist");

                    b.Property<string>("WifiPassword")
                        .HasColumnName("wifi_password");

                    b.HasKey("UUID");

                    b.ToTable("wp_user_settings");
                });

            // All relationships cascade: deleting a user removes its devices, groups and settings,
            // and through them services, characteristics and group items.
            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceEntity", b =>
                {
                    b.HasOne("LorroTro.App.Data.Entities.UserEntity", "User")
                        .WithMany("Devices")
                        .HasForeignKey("UserUUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceServiceCharacteristicEntity", b =>
                {
                    b.HasOne("LorroTro.App.Data.Entities.DeviceServiceEntity", "Service")
                        .WithMany("Characteristics")
                        .HasForeignKey("ServiceUUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceServiceEntity", b =>
                {
                    b.HasOne("LorroTro.App.Data.Entities.DeviceEntity", "Device")
                        .WithMany("Services")
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceSettingsEntity", b =>
                {
                    // One-to-one: the settings row's UUID is the foreign key, so settings can only
                    // exist for an existing device UUID.
                    b.HasOne("LorroTro.App.Data.Entities.DeviceEntity", "Device")
                        .WithOne("Settings")
                        .HasForeignKey("LorroTro.App.Data.Entities.DeviceSettingsEntity", "UUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.GroupEntity", b =>
                {
                    b.HasOne("LorroTro.App.Data.Entities.UserEntity", "User")
                        .WithMany("Groups")
                        .HasForeignKey("UserUUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.GroupItemEntity", b =>
                {
                    // Group items also cascade from the characteristic, service and device they
                    // point at, so removing any of those removes the group items that reference it
                    // even when the group stays.
                    b.HasOne("LorroTro.App.Data.Entities.DeviceServiceCharacteristicEntity", "Characteristic")
                        .WithMany()
                        .HasForeignKey("CharacteristicUUID")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("LorroTro.App.Data.Entities.DeviceEntity", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade);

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
                    b.HasOne("LorroTro.App.Data.Entities.GroupEntity", "Group")
                        .WithOne("Settings")
                        .HasForeignKey("LorroTro.App.Data.Entities.GroupSettingsEntity", "UUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // User settings share the user's UUID and are deleted with the user.
            modelBuilder.Entity("LorroTro.App.Data.Entities.UserSettingsEntity", b =>
                {
                    b.HasOne("LorroTro.App.Data.Entities.UserEntity", "User")
                        .WithOne("Settings")
                        .HasForeignKey("LorroTro.App.Data.Entities.UserSettingsEntity", "UUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }
    }
}
