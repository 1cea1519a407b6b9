/*
 * Creates the first schema of the SQLite database. Up builds four standalone tables
 * (ConfigurationOptions, DownloadRequests, JDownloadUsers, ScheduledDownloads) and
 * DownloadPackage, whose rows point at DownloadRequests. Every table has an autoincrementing
 * INTEGER key, and most other columns are nullable TEXT. Up creates DownloadRequests before
 * DownloadPackage, and Down drops DownloadPackage before DownloadRequests. That order means the
 * foreign key never refers to a table that is not there.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DraleFen.JDescarga.Infrastructure.Migrations.JLectorCfdi
{
    /// <inheritdoc />
    public partial class InitialJLectorCfdiMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Holds name and value pairs. Both columns are nullable, and ConfigurationName has no
            // unique constraint, so the schema allows duplicate names.
            migrationBuilder.CreateTable(
                name: "ConfigurationOptions",
                columns: table => new
                {
                    ConfigurationOptionId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ConfigurationName = table.Column<string>(type: "TEXT", nullable: true),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key is the autoincrement column, so SQLite assigns each new row a value
                    // that is not reused after deletes.
                    table.PrimaryKey("PK_ConfigurationOptions", x => x.ConfigurationOptionId);
                });

            // DownloadRequestId is the parent key for DownloadPackage rows. Counts and status
            // codes are non-null INTEGER columns. The dates (InitialDate, FinalDate, RequestDate)
            // and the columns IsDownloaded, WasSent and RemainingDownloads are nullable TEXT, so
            // their stored form is whatever text the mapped entity writes.
            migrationBuilder.CreateTable(
                name: "DownloadRequests",
                columns: table => new
                {
                    DownloadRequestId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DownloadCount = table.Column<int>(type: "INTEGER", nullable: false),
                    RequestStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    RequestId = table.Column<string>(type: "TEXT", nullable: true),
                    StatusCode = table.Column<int>(type: "INTEGER", nullable: false),
                    RequestStatusCode = table.Column<int>(type: "INTEGER", nullable: false),
                    Message = table.Column<string>(type: "TEXT", nullable: true),
                    ApplicantRfc = table.Column<string>(type: "TEXT", nullable: true),
                    InitialDate = table.Column<string>(type: "TEXT", nullable: true),
                    FinalDate = table.Column<string>(type: "TEXT", nullable: true),
                    PrivateKeyPassword = table.Column<string>(type: "TEXT", nullable: true),
                    PfxPath = table.Column<string>(type: "TEXT", nullable: true),
                    DownloadRequestType = table.Column<string>(type: "TEXT", nullable: true),
                    RequestDate = table.Column<string>(type: "TEXT", nullable: true),
                    SentOrReceived = table.Column<string>(type: "TEXT", nullable: true),
                    RemainingDownloads = table.Column<string>(type: "TEXT", nullable: true),
                    XmlDownloadFolder = table.Column<string>(type: "TEXT", nullable: true),
                    IsDownloaded = table.Column<string>(type: "TEXT", nullable: true),
                    WasSent = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DownloadRequests", x => x.DownloadRequestId);
                });

            // Holds RFC, name and password, all as nullable TEXT. RFC has no uniqueness declared,
            // so the schema accepts two users with the same RFC.
            migrationBuilder.CreateTable(
                name: "JDownloadUsers",
                columns: table => new
                {
                    JDownloadUserId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RFC = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Password = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_JDownloadUsers", x => x.JDownloadUserId);
                });

            // IsValid is a bool stored as INTEGER, unlike the TEXT columns on DownloadRequests.
            // RowNumber and IsValid are the only non-null columns besides the key, so a row needs
            // values for them even when every path is empty.
            migrationBuilder.CreateTable(
                name: "ScheduledDownloads",
                columns: table => new
                {
                    ScheduledDownloadId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Rfc = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    PfxRoute = table.Column<string>(type: "TEXT", nullable: true),
                    CertRoute = table.Column<string>(type: "TEXT", nullable: true),
                    PrivateKeyRoute = table.Column<string>(type: "TEXT", nullable: true),
                    PrivateKeyPassword = table.Column<string>(type: "TEXT", nullable: true),
                    OpinionCumplimientoRoute = table.Column<string>(type: "TEXT", nullable: true),
                    OpinionCumplimientoWasDownload = table.Column<string>(type: "TEXT", nullable: true),
                    IssuedExcelWorkbookRoute = table.Column<string>(type: "TEXT", nullable: true),
                    IssuedSheet = table.Column<string>(type: "TEXT", nullable: true),
                    ReceivedExcelWorkbookRoute = table.Column<string>(type: "TEXT", nullable: true),
                    ReceivedSheet = table.Column<string>(type: "TEXT", nullable: true),
                    RowNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    IsValid = table.Column<bool>(type: "INTEGER", nullable: false),
                    Message = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ScheduledDownloads", x => x.ScheduledDownloadId);
                });

            // Each package belongs to exactly one download request, because DownloadRequestId is
            // non-null.
            migrationBuilder.CreateTable(
                name: "DownloadPackage",
                columns: table => new
                {
                    DownloadPackageId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PackageId = table.Column<string>(type: "TEXT", nullable: true),
                    DownloadRequestId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DownloadPackage", x => x.DownloadPackageId);
                    // Cascade means that deleting a DownloadRequests row also deletes its
                    // DownloadPackage rows.
                    table.ForeignKey(
                        name: "FK_DownloadPackage_DownloadRequests_DownloadRequestId",
                        column: x => x.DownloadRequestId,
                        principalTable: "DownloadRequests",
                        principalColumn: "DownloadRequestId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes the foreign key column, so finding a request's packages, including during a
            // cascade delete, does not scan the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_DownloadPackage_DownloadRequestId",
                table: "DownloadPackage",
                column: "DownloadRequestId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // ConfigurationOptions has no relations, so its place in the drop order does not
            // matter.
            migrationBuilder.DropTable(
                name: "ConfigurationOptions");

            // DownloadPackage has to be dropped before DownloadRequests, which its foreign key
            // references.
            migrationBuilder.DropTable(
                name: "DownloadPackage");

            migrationBuilder.DropTable(
                name: "JDownloadUsers");

            migrationBuilder.DropTable(
                name: "ScheduledDownloads");

            // DownloadRequests is dropped last, once no table references it.
            migrationBuilder.DropTable(
                name: "DownloadRequests");
        }
    }
}
