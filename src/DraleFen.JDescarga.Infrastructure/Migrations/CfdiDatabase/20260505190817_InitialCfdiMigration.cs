/*
 * Defines the first SQLite schema step for CFDI records: a table of CFDI rows keyed by an
 * auto-incrementing id, and a child table of relation rows that point to a parent CFDI through a
 * foreign key. Up creates the parent table first, then the child table, then an index on the
 * child's foreign key. Down drops the tables in the reverse order.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace DraleFen.JDescarga.Infrastructure.Migrations.CfdiDatabase;

/// <inheritdoc />
public partial class InitialCfdiMigration : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Column types follow SQLite storage classes: whole numbers are stored as INTEGER, while
        // strings, the DateOnly Fecha and the decimal Total are stored as TEXT. SQLite itself does
        // not enforce the maxLength values.
        migrationBuilder.CreateTable(
            name: "ManagedJCfdis",
            columns: table => new
            {
                ManagedJCfdiId = table.Column<long>(type: "INTEGER", nullable: false)
                    .Annotation("Sqlite:Autoincrement", true),
                UUID = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false),
                Fecha = table.Column<DateOnly>(type: "TEXT", nullable: false),
                Total = table.Column<decimal>(type: "TEXT", nullable: false),
                Estatus = table.Column<string>(type: "TEXT", maxLength: 1, nullable: false),
                EsCancelable = table.Column<string>(type: "TEXT", maxLength: 3, nullable: true),
                EstatusCancelacion = table.Column<string>(type: "TEXT", maxLength: 3, nullable: true),
                ValidacionEFOS = table.Column<short>(type: "INTEGER", maxLength: 20, nullable: false)
            },
            constraints: table =>
            {
                // Because of the Autoincrement annotation, SQLite does not reuse the ids of
                // deleted rows.
                table.PrimaryKey("PK_ManagedJCfdis", x => x.ManagedJCfdiId);
            });

        // This table must be created after ManagedJCfdis because its foreign key references that
        // table.
        migrationBuilder.CreateTable(
            name: "RelacionesCfdi",
            columns: table => new
            {
                ManagedJCfdiId = table.Column<long>(type: "INTEGER", nullable: false),
                TipoRelacion = table.Column<string>(type: "TEXT", maxLength: 2, nullable: false),
                UuidRelacionado = table.Column<string>(type: "TEXT", maxLength: 36, nullable: false)
            },
            constraints: table =>
            {
                // With Cascade, deleting a ManagedJCfdis row also deletes every relation row that
                // carries its id.
                table.ForeignKey(
                    name: "FK_RelacionesCfdi_ManagedJCfdis_ManagedJCfdiId",
                    column: x => x.ManagedJCfdiId,
                    principalTable: "ManagedJCfdis",
                    principalColumn: "ManagedJCfdiId",
                    onDelete: ReferentialAction.Cascade);
            });

        // Indexing the foreign key column speeds up fetching one CFDI's relations and the
        // cascading deletes.
        migrationBuilder.CreateIndex(
            name: "IX_RelacionesCfdi_ManagedJCfdiId",
            table: "RelacionesCfdi",
            column: "ManagedJCfdiId");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The child table is dropped first, while its foreign key still references ManagedJCfdis.
        migrationBuilder.DropTable(
            name: "RelacionesCfdi");

        migrationBuilder.DropTable(
            name: "ManagedJCfdis");
    }
}
