/*
 * Adds a required integer decimal_places column to wp_user_settings on upgrade and drops it on
 * rollback, which discards any values stored in it.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace LorroTro.App.Core.Migrations
{
    public partial class AddUserSettingsEntityDecimalPlaces : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows already in the table receive 0, because the column is not nullable.
            migrationBuilder.AddColumn<int>(
                name: "decimal_places",
                table: "wp_user_settings",
                nullable: false,
                defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "decimal_places",
                table: "wp_user_settings");
        }
    }
}
