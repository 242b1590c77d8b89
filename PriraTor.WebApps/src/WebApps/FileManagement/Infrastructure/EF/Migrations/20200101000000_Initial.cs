/*
 * Creates the schema that FileStorageContext maps: a Files table keyed by Guid, and two child
 * tables, Attachments and Artefacts, that each point at their file through FileId. Up creates the
 * parent table first so the child foreign keys have a table to reference, then adds the indexes.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace PriraTor.WebApps.FileManagement.Infrastructure.EF.Migrations
{
    [DbContext(typeof(FileStorageContext))]
    [Migration("20200101000000_Initial")]
    public class Initial : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Metadata and History are nullable text columns that hold JSON; Created is required.
            migrationBuilder.CreateTable(
                name: "Files",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    SubjectName = table.Column<string>(nullable: true),
                    Created = table.Column<DateTime>(nullable: false),
                    Metadata = table.Column<string>(nullable: true),
                    History = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Files", x => x.Id));

            migrationBuilder.CreateTable(
                name: "Attachments",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    FileId = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Attachments", x => x.Id);
                    // With cascade delete, removing a Files row also removes its Attachments rows.
                    table.ForeignKey("FK_Attachments_Files_FileId", x => x.FileId, "Files", "Id", onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Artefacts",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    FileId = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    Type = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Artefacts", x => x.Id);
                    table.ForeignKey("FK_Artefacts_Files_FileId", x => x.FileId, "Files", "Id", onDelete: ReferentialAction.Cascade);
                });

            // SubjectName is indexed for lookups by subject name; the two FileId indexes let the
            // children of one file be found without scanning the whole child table.
            migrationBuilder.CreateIndex("IX_Files_SubjectName", "Files", "SubjectName");
            migrationBuilder.CreateIndex("IX_Attachments_FileId", "Attachments", "FileId");
            migrationBuilder.CreateIndex("IX_Artefacts_FileId", "Artefacts", "FileId");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The child tables are dropped before Files, in the reverse of the order Up creates
            // them, so no table is dropped while a foreign key still references it.
            migrationBuilder.DropTable("Attachments");
            migrationBuilder.DropTable("Artefacts");
            migrationBuilder.DropTable("Files");
        }
    }
}
