/*
 * Builds the database schema for users, devices, device services and their characteristics,
 * groups, group items, and one settings table each for users, devices and groups. Up creates each
 * table only after the tables its foreign keys point to, then adds an index on each non-key
 * foreign key column. Down drops the tables in an order where every referencing table goes before
 * the table it references. The settings tables reuse their owner's uuid as both primary key and
 * foreign key, so the relation is one-to-one. The other half of this partial class,
 * BuildTargetModel, describes the same tables, keys, indexes and cascades as the entity model.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace LorroTro.App.Data.Migrations
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// Applies the schema to a database. The order of CreateTable calls matters, because a
        /// foreign key can only name a principal table that already exists.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // wp_user has no foreign keys. It is created first because wp_device, wp_group and
            // wp_user_settings all reference its uuid.
            migrationBuilder.CreateTable(
                name: "wp_user",
                columns: table => new
                {
                    uuid = table.Column<Guid>(nullable: false),
                    authentication = table.Column<string>(nullable: true),
                    email_address = table.Column<string>(nullable: true),
                    family_name = table.Column<string>(nullable: true),
                    given_name = table.Column<string>(nullable: true),
                    phone_number = table.Column<string>(nullable: true),
                    username = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_wp_user", x => x.uuid);
                });

            // Each device row must name an owning user through user_uuid. The column is not
            // nullable, so a device cannot exist without a user.
            migrationBuilder.CreateTable(
                name: "wp_device",
                columns: table => new
                {
                    uuid = table.Column<Guid>(nullable: false),
                    firmware_version = table.Column<string>(nullable: true),
                    is_online = table.Column<bool>(nullable: false),
                    mac_address = table.Column<string>(nullable: true),
                    model = table.Column<string>(nullable: true),
                    name = table.Column<string>(nullable: true),
                    type = table.Column<string>(nullable: true),
                    user_count = table.Column<int>(nullable: false),
                    user_uuid = table.Column<Guid>(nullable: false),
                    variant = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_wp_device", x => x.uuid);
                    // Cascade means deleting a user deletes that user's devices. Those deletes in
                    // turn cascade to device services, characteristics, device settings and group
                    // items.
                    table.ForeignKey(
                        name: "FK_wp_device_wp_user_user_uuid",
                        column: x => x.user_uuid,
                        principalTable: "wp_user",
                        principalColumn: "uuid",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "wp_group",
                columns: table => new
                {
                    uuid = table.Column<Guid>(nullable: false),
                    name = table.Column<string>(nullable: true),
                    user_uuid = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_wp_group", x => x.uuid);
                    table.ForeignKey(
                        name: "FK_wp_group_wp_user_user_uuid",
                        column: x => x.user_uuid,
                        principalTable: "wp_user",
                        principalColumn: "uuid",
                        onDelete: ReferentialAction.Cascade);
                });

            // User settings depend only on wp_user. The uuid column has no separate generation
            // here; the designer omits ValueGeneratedOnAdd for it, unlike the owning tables.
            migrationBuilder.CreateTable(
                name: "wp_user_settings",
                columns: table => new
                {
                    uuid = table.Column<Guid>(nullable: false),
                    dark_mode_style = table.Column<int>(nullable: false),
                    developer_options_enabled = table.Column<bool>(nullable: false),
                    energy_tariff = table.Column<float>(nullable: false),
                    use_twenty_four_hour_view = table.Column<bool>(nullable: false),
                    default_date_range = table.Column<int>(nullable: false),
                    variant_blacklist = table.Column<string>(nullable: true),
                    wifi_password = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_wp_user_settings", x => x.uuid);
                    // The foreign key sits on the primary key column itself. A settings row must
                    // carry the same uuid as an existing user, and since uuid is unique, a user
                    // can have at most one settings row.
                    table.ForeignKey(
                        name: "FK_wp_user_settings_wp_user_uuid",
                        column: x => x.uuid,
                        principalTable: "wp_user",
                        principalColumn: "uuid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created after wp_device because device_uuid references it. type_uuid has no foreign
            // key and is stored as a plain value.
            migrationBuilder.CreateTable(
                name: "wp_device_service",
                columns: table => new
                {
                    uuid = table.Column<Guid>(nullable: false),
                    caption = table.Column<string>(nullable: true),
                    device_uuid = table.Column<Guid>(nullable: false),
                    type_uuid = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_wp_device_service", x => x.uuid);
                    table.ForeignKey(
                        name: "FK_wp_device_service_wp_device_device_uuid",
                        column: x => x.device_uuid,
                        principalTable: "wp_device",
                        principalColumn: "uuid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Follows the same shared-key pattern as wp_user_settings, giving each device at most
            // one settings row. Deleting the device deletes that row.
            migrationBuilder.CreateTable(
                name: "wp_device_settings",
                columns: table => new
                {
                    uuid = table.Column<Guid>(nullable: false),
                    display_color = table.Column<int>(nullable: false),
                    image = table.Column<byte[]>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_wp_device_settings", x => x.uuid);
                    table.ForeignKey(
                        name: "FK_wp_device_settings_wp_device_uuid",
                        column: x => x.uuid,
                        principalTable: "wp_device",
                        principalColumn: "uuid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Shares its key with wp_group in the same way. It is created after wp_group so the
            // foreign key target exists.
            migrationBuilder.CreateTable(
                name: "wp_group_settings",
                columns: table => new
                {
                    uuid = table.Column<Guid>(nullable: false),
                    display_color = table.Column<int>(nullable: false),
                    image = table.Column<byte[]>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_wp_group_settings", x => x.uuid);
                    table.ForeignKey(
                        name: "FK_wp_group_settings_wp_group_uuid",
                        column: x => x.uuid,
                        principalTable: "wp_group",
                        principalColumn: "uuid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Characteristics hang off services, so this table comes after wp_device_service.
            // Deleting a service removes its characteristics.
            migrationBuilder.CreateTable(
                name: "wp_device_service_characteristic",
                columns: table => new
                {
                    uuid = table.Column<Guid>(nullable: false),
                    characteristic_name = table.Column<string>(nullable: true),
                    service_uuid = table.Column<Guid>(nullable: false),
                    type_uuid = table.Column<Guid>(nullable: false),
                    value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_wp_device_service_characteristic", x => x.uuid);
                    table.ForeignKey(
                        name: "FK_wp_device_service_characteristic_wp_device_service_service_uuid",
                        column: x => x.service_uuid,
                        principalTable: "wp_device_service",
                        principalColumn: "uuid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Created last among the tables because its rows reference four other tables:
            // characteristic, device, group and service. All four columns are required, so an item
            // always points at one row in each.
            migrationBuilder.CreateTable(
                name: "wp_group_item",
                columns: table => new
                {
                    uuid = table.Column<Guid>(nullable: false),
                    characteristic_uuid = table.Column<Guid>(nullable: false),
                    device_uuid = table.Column<Guid>(nullable: false),
                    group_uuid = table.Column<Guid>(nullable: false),
                    service_uuid = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_wp_group_item", x => x.uuid);
                    // Deleting a characteristic deletes every group item that points at it, in any
                    // group.
                    table.ForeignKey(
                        name: "FK_wp_group_item_wp_device_service_characteristic_characteristic_uuid",
                        column: x => x.characteristic_uuid,
                        principalTable: "wp_device_service_characteristic",
                        principalColumn: "uuid",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_wp_group_item_wp_device_device_uuid",
                        column: x => x.device_uuid,
                        principalTable: "wp_device",
                        principalColumn: "uuid",
                        onDelete: ReferentialAction.Cascade);
                    // Only this foreign key belongs to the group's own item collection. The other
                    // three link an item to what it shows, and the designer gives them no
                    // collection on the other side.
                    table.ForeignKey(
                        name: "FK_wp_group_item_wp_group_group_uuid",
                        column: x => x.group_uuid,
                        principalTable: "wp_group",
                        principalColumn: "uuid",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_wp_group_item_wp_device_service_service_uuid",
                        column: x => x.service_uuid,
                        principalTable: "wp_device_service",
                        principalColumn: "uuid",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes cover the foreign key columns used to find a parent's children. For example,
            // this one serves looking up a user's devices by user_uuid. The shared-key settings
            // tables need no extra index, because their uuid is already the primary key.
            migrationBuilder.CreateIndex(
                name: "IX_wp_device_user_uuid",
                table: "wp_device",
                column: "user_uuid");

            migrationBuilder.CreateIndex(
                name: "IX_wp_device_service_device_uuid",
                table: "wp_device_service",
                column: "device_uuid");

            migrationBuilder.CreateIndex(
                name: "IX_wp_device_service_characteristic_service_uuid",
                table: "wp_device_service_characteristic",
                column: "service_uuid");

            migrationBuilder.CreateIndex(
                name: "IX_wp_group_user_uuid",
                table: "wp_group",
                column: "user_uuid");

            // wp_group_item gets one index per foreign key column, four in all, matching the four
            // HasIndex calls in the designer model.
            migrationBuilder.CreateIndex(
                name: "IX_wp_group_item_characteristic_uuid",
                table: "wp_group_item",
                column: "characteristic_uuid");

            migrationBuilder.CreateIndex(
                name: "IX_wp_group_item_device_uuid",
                table: "wp_group_item",
                column: "device_uuid");

            migrationBuilder.CreateIndex(
                name: "IX_wp_group_item_group_uuid",
                table: "wp_group_item",
                column: "group_uuid");

            migrationBuilder.CreateIndex(
                name: "IX_wp_group_item_service_uuid",
                table: "wp_group_item",
                column: "service_uuid");
        }

        /// <summary>
        /// Reverses Up by dropping every table. Indexes and foreign keys go away with their tables,
        /// so they are not dropped separately.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // A table can be dropped only when no remaining table still references it. The tables
            // with no dependents, the settings tables and wp_group_item, go first.
            migrationBuilder.DropTable(
                name: "wp_device_settings");

            migrationBuilder.DropTable(
                name: "wp_group_item");

            migrationBuilder.DropTable(
                name: "wp_group_settings");

            migrationBuilder.DropTable(
                name: "wp_user_settings");

            // By this point wp_group_item is gone, so nothing still references
            // wp_device_service_characteristic.
            migrationBuilder.DropTable(
                name: "wp_device_service_characteristic");

            // wp_group_item and wp_group_settings were dropped above, which frees wp_group to go.
            migrationBuilder.DropTable(
                name: "wp_group");

            migrationBuilder.DropTable(
                name: "wp_device_service");

            // wp_device is dropped only after all four of its dependents are gone: device
            // settings, group items, characteristics and services.
            migrationBuilder.DropTable(
                name: "wp_device");

            // wp_user is referenced by devices, groups and user settings, so it is dropped last.
            migrationBuilder.DropTable(
                name: "wp_user");
        }
    }
}
