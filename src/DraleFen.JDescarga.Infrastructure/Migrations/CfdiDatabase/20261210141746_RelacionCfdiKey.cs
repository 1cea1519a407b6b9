/*
 * Replaces the single-column index on RelacionesCfdi.ManagedJCfdiId with a composite primary key
 * on ManagedJCfdiId and UuidRelacionado. Down reverses both steps.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DraleFen.JDescarga.Infrastructure.Migrations.CfdiDatabase
{
    /// <inheritdoc />
    public partial class RelacionCfdiKey : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_RelacionesCfdi_ManagedJCfdiId",
                table: "RelacionesCfdi");

            // Adding the key fails if any two existing rows share the same ManagedJCfdiId and
            // UuidRelacionado pair.
            migrationBuilder.AddPrimaryKey(
                name: "PK_RelacionesCfdi",
                table: "RelacionesCfdi",
                columns: new[] { "ManagedJCfdiId", "UuidRelacionado" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down mirrors Up in reverse: the key goes first, then the index is recreated so
            // lookups by ManagedJCfdiId still have one.
            migrationBuilder.DropPrimaryKey(
                name: "PK_RelacionesCfdi",
                table: "RelacionesCfdi");

            migrationBuilder.CreateIndex(
                name: "IX_RelacionesCfdi_ManagedJCfdiId",
                table: "RelacionesCfdi",
                column: "ManagedJCfdiId");
        }
    }
}
