/*
 * Creates the client's local SQLite schema through EF Core. Up first creates the five tables that
 * reference no other table. It then creates the tables holding foreign keys, two of them join
 * tables for many-to-many links, and last the indexes on foreign key columns. Down drops all ten
 * tables, each before any table it references, so no foreign key is left pointing at a dropped
 * table.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Installer.Client.Core.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A group carries only its sort order, and ExecutablePaths rows refer to it through an
            // optional key. The Sqlite:Autoincrement annotation, used on every single-column key
            // here, keeps SQLite from reusing the id of a deleted row.
            migrationBuilder.CreateTable(
                name: "ExecutablePathGroups",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SortOrder = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExecutablePathGroups", x => x.Id);
                });

            // This table has no foreign key to or from it. Its DateTime column is stored as TEXT
            // because SQLite has no date type, and InstallationState is stored as an integer.
            migrationBuilder.CreateTable(
                name: "InstallationInfo",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LastUpdateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    InstallationState = table.Column<int>(type: "INTEGER", nullable: false),
                    InstallDir = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InstallationInfo", x => x.Id);
                });

            // Holds an installed version number. FileData and both join tables point at this
            // table, so it is created before them.
            migrationBuilder.CreateTable(
                name: "InstalledInstallableInfo",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    InstalledInstallableVersion = table.Column<long>(type: "INTEGER", nullable: false),
                    LastUpdateDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InstalledInstallableInfo", x => x.Id);
                });

            // Describes a package. All its text columns may be null, and the bool Hidden is stored
            // as INTEGER 0 or 1.
            migrationBuilder.CreateTable(
                name: "PackageInfo",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    ContextMenuApplicationName = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    IconUrl = table.Column<string>(type: "TEXT", nullable: true),
                    StartPath = table.Column<string>(type: "TEXT", nullable: true),
                    StartArguments = table.Column<string>(type: "TEXT", nullable: true),
                    ReleaseNotes = table.Column<string>(type: "TEXT", nullable: true),
                    SortOrder = table.Column<long>(type: "INTEGER", nullable: false),
                    Hidden = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PackageInfo", x => x.Id);
                });

            // Its key is an int, unlike the long keys elsewhere, and UsersId in the join table
            // uses the same int type so the foreign key matches.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Username = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                });

            // InstallableId is a plain column with no foreign key, so the database does not check
            // it against any table.
            migrationBuilder.CreateTable(
                name: "ExecutablePaths",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    InstallableId = table.Column<long>(type: "INTEGER", nullable: false),
                    ApplicationName = table.Column<string>(type: "TEXT", nullable: true),
                    ExecutablePath = table.Column<string>(type: "TEXT", nullable: true),
                    IconPath = table.Column<string>(type: "TEXT", nullable: true),
                    ShowInSettings = table.Column<bool>(type: "INTEGER", nullable: false),
                    SortOrder = table.Column<long>(type: "INTEGER", nullable: false),
                    InstallableExecutablePathGroupId = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExecutablePaths", x => x.Id);
                    // No onDelete is given, so the action is NoAction. While SQLite enforces
                    // foreign keys, a group still referenced by a path cannot be deleted until
                    // that path's group id is set to null or the path is removed.
                    table.ForeignKey(
                        name: "FK_ExecutablePaths_ExecutablePathGroups_InstallableExecutablePathGroupId",
                        column: x => x.InstallableExecutablePathGroupId,
                        principalTable: "ExecutablePathGroups",
                        principalColumn: "Id");
                });

            // LastWriteTimeUtc is declared as a string, not a DateTime, so the value is stored
            // exactly as the application formats it.
            migrationBuilder.CreateTable(
                name: "FileData",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Path = table.Column<string>(type: "TEXT", nullable: false),
                    LastWriteTimeUtc = table.Column<string>(type: "TEXT", nullable: false),
                    Version = table.Column<long>(type: "INTEGER", nullable: false),
                    InstalledInstallableInfoId = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FileData", x => x.Id);
                    // The same NoAction rule applies: an InstalledInstallableInfo row cannot be
                    // deleted while FileData rows still refer to it.
                    table.ForeignKey(
                        name: "FK_FileData_InstalledInstallableInfo_InstalledInstallableInfoId",
                        column: x => x.InstalledInstallableInfoId,
                        principalTable: "InstalledInstallableInfo",
                        principalColumn: "Id");
                });

            // Packages form a tree. ParentId points to another row of this table and PackageId to
            // its PackageInfo; both are optional, so a root package has a null ParentId.
            migrationBuilder.CreateTable(
                name: "Packages",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    HasSucceded = table.Column<bool>(type: "INTEGER", nullable: false),
                    PackageId = table.Column<long>(type: "INTEGER", nullable: true),
                    ParentId = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // Packages is created after PackageInfo because its PackageId key refers to
                    // that table.
                    table.PrimaryKey("PK_Packages", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Packages_PackageInfo_PackageId",
                        column: x => x.PackageId,
                        principalTable: "PackageInfo",
                        principalColumn: "Id");
                    // This is a self-reference, and because of NoAction a parent cannot be deleted
                    // while children still point to it.
                    table.ForeignKey(
                        name: "FK_Packages_Packages_ParentId",
                        column: x => x.ParentId,
                        principalTable: "Packages",
                        principalColumn: "Id");
                });

            // Join table for the many-to-many link between installed installables and users; its
            // two-column key stops the same pair from being stored twice.
            migrationBuilder.CreateTable(
                name: "InstalledInstallableInfoUser",
                columns: table => new
                {
                    InstallableInfoId = table.Column<long>(type: "INTEGER", nullable: false),
                    UsersId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InstalledInstallableInfoUser", x => new { x.InstallableInfoId, x.UsersId });
                    // Cascade on both keys removes the link rows when either the installable or
                    // the user is deleted, which the NoAction keys above do not do.
                    table.ForeignKey(
                        name: "FK_InstalledInstallableInfoUser_InstalledInstallableInfo_InstallableInfoId",
                        column: x => x.InstallableInfoId,
                        principalTable: "InstalledInstallableInfo",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_InstalledInstallableInfoUser_Users_UsersId",
                        column: x => x.UsersId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Join table linking installed installables with Packages rows, with the same
            // composite key and cascade deletes on both sides.
            migrationBuilder.CreateTable(
                name: "InstalledInstallableInfoInstalledPackage",
                columns: table => new
                {
                    InstalledInstallablesId = table.Column<long>(type: "INTEGER", nullable: false),
                    PackagesId = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key is the pair of ids, so one installable can link to many packages and
                    // one package to many installables, but each pair only once.
                    table.PrimaryKey("PK_InstalledInstallableInfoInstalledPackage", x => new { x.InstalledInstallablesId, x.PackagesId });
                    table.ForeignKey(
                        name: "FK_InstalledInstallableInfoInstalledPackage_InstalledInstallableInfo_InstalledInstallablesId",
                        column: x => x.InstalledInstallablesId,
                        principalTable: "InstalledInstallableInfo",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_InstalledInstallableInfoInstalledPackage_Packages_PackagesId",
                        column: x => x.PackagesId,
                        principalTable: "Packages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each index covers one foreign key column, so finding the rows that belong to a
            // parent does not scan the table.
            migrationBuilder.CreateIndex(
                name: "IX_ExecutablePaths_InstallableExecutablePathGroupId",
                table: "ExecutablePaths",
                column: "InstallableExecutablePathGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_FileData_InstalledInstallableInfoId",
                table: "FileData",
                column: "InstalledInstallableInfoId");

            // Only PackagesId needs its own index: the primary key starts with
            // InstalledInstallablesId and already serves lookups by that column.
            migrationBuilder.CreateIndex(
                name: "IX_InstalledInstallableInfoInstalledPackage_PackagesId",
                table: "InstalledInstallableInfoInstalledPackage",
                column: "PackagesId");

            // Likewise only UsersId is indexed, since InstallableInfoId leads the primary key.
            migrationBuilder.CreateIndex(
                name: "IX_InstalledInstallableInfoUser_UsersId",
                table: "InstalledInstallableInfoUser",
                column: "UsersId");

            migrationBuilder.CreateIndex(
                name: "IX_Packages_PackageId",
                table: "Packages",
                column: "PackageId");

            // Lets the children of a package be found by ParentId without a scan.
            migrationBuilder.CreateIndex(
                name: "IX_Packages_ParentId",
                table: "Packages",
                column: "ParentId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables holding foreign keys go first: ExecutablePaths before ExecutablePathGroups,
            // FileData and both join tables before InstalledInstallableInfo, and Packages before
            // PackageInfo. This way no drop leaves a key pointing at a missing table.
            migrationBuilder.DropTable(
                name: "ExecutablePaths");

            migrationBuilder.DropTable(
                name: "FileData");

            migrationBuilder.DropTable(
                name: "InstallationInfo");

            migrationBuilder.DropTable(
                name: "InstalledInstallableInfoInstalledPackage");

            migrationBuilder.DropTable(
                name: "InstalledInstallableInfoUser");

            migrationBuilder.DropTable(
                name: "ExecutablePathGroups");

            // Packages is dropped after both join tables that refer to it and before PackageInfo,
            // which it refers to.
            migrationBuilder.DropTable(
                name: "Packages");

            migrationBuilder.DropTable(
                name: "InstalledInstallableInfo");

            migrationBuilder.DropTable(
                name: "Users");

            migrationBuilder.DropTable(
                name: "PackageInfo");
        }
    }
}
