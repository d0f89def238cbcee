/*
 * Entity Framework context over a SQLite installation database holding packages, installed files,
 * users, executables and logs. The path constructor brings the schema up to date on creation and
 * can open the file read-only with change tracking off. OnConfiguring builds the connection from
 * the two fields that this constructor sets before it first touches Database.
 */
using Installer.Client.Core.Installing.Data.Models.Entities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Installer.Client.Core.Installing.Data.Models
{
    public class InstallationDbContext : DbContext
    {
        private readonly string? _dbPath;
        private readonly bool _isReadonly;

        public InstallationDbContext()
        {
            Database.Migrate();
        }

        public InstallationDbContext(string dbPath, bool isReadonly = false)
        {
            _dbPath = dbPath;
            _isReadonly = isReadonly;

            // Query results from a read-only context are not tracked for saving.
            if (isReadonly)
            {
                ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
            }

            // For a missing file, Migrate creates the database and applies every migration, so
            // EnsureCreated then finds it present and does nothing.
            if (!System.IO.File.Exists(_dbPath))
            {
                Database.Migrate();
                Database.EnsureCreated();
            }
            else
            {
                // On an existing file, a failed migration is ignored and construction completes;
                // this includes any write attempted over a read-only connection.
                try
                {
                    Database.Migrate();
                }
                catch { }
            }
        }

        public DbSet<Log> Logs { get; set; } = null;
        public DbSet<InstalledPackage> Packages { get; set; } = null;
        public DbSet<PackageInfo> PackageInfo { get; set; } = null;
        public DbSet<FileData> FileData { get; set; } = null;
        public DbSet<User> Users { get; set; } = null;
        public DbSet<InstallationInfo> InstallationInfo { get; set; } = null;
        public DbSet<InstalledInstallableInfo> InstalledInstallableInfo { get; set; } = null;
        public DbSet<InstallableExecutablePathGroup> ExecutablePathGroups { get; set; } = null;
        public DbSet<InstallableExecutablePath> ExecutablePaths { get; set; } = null;

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            builder.Entity<Log>().ToTable("Logs", table => { table.ExcludeFromMigrations(); });
        }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            // ReadOnly mode follows the constructor flag. Pooling is off, so each closed
            // connection releases the file instead of staying open in a pool.
            var builder = new SqliteConnectionStringBuilder
            {
                Mode = _isReadonly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate,
                DataSource = _dbPath,
                Pooling = false,
            };

            options.UseSqlite(builder.ConnectionString);
        }
    }
}
