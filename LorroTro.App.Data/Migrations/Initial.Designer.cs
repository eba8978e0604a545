using LorroTro.App.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace LorroTro.App.Data.Migrations
{
    [DbContext(typeof(MainContext))]
    [Migration("20190801172403_Initial")]
    partial class Initial
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceEntity", b =>
                {
                    b.Property<Guid>("UUID")
                        .HasColumnName("uuid")
                        .ValueGeneratedOnAdd();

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

                    b.HasIndex("UserUUID");

                    b.ToTable("wp_device");
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.DeviceServiceCharacteristicEntity", b =>
                {
                    b.Property<Guid>("UUID")
                        .HasColumnName("uuid")
                        .ValueGeneratedOnAdd();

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
                        .HasColumnName("uuid")
                        .ValueGeneratedOnAdd();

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
                    b.Property<Guid>("UUID")
                        .HasColumnName("uuid");

                    b.Property<int>("DisplayColor")
                        .HasColumnName("display_color");

                    b.Property<byte[]>("Image")
                        .HasColumnName("image");

                    b.HasKey("UUID");

                    b.ToTable("wp_device_settings");
                });

            modelBuilder.Entity("LorroTro.App.Data.Entities.GroupEntity", b =>
                {
                    b.Property<Guid>("UUID")
                        .HasColumnName("uuid")
                        .ValueGeneratedOnAdd();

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
                        .HasColumnName("uuid")
                        .ValueGeneratedOnAdd();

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
                        .HasColumnName("uuid")
                        .ValueGeneratedOnAdd();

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

            modelBuilder.Entity("LorroTro.App.Data.Entities.UserSettingsEntity", b =>
                {
                    b.HasOne("LorroTro.App.Data.Entities.UserEntity", "User")
                        .WithOne("Settings")
                        .HasForeignKey("LorroTro.App.Data.Entities.UserSettingsEntity", "UUID")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
