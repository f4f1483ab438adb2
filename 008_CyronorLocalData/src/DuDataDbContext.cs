/*
 * Defines the EF Core context over the local data tables, whose model adapts to the optional
 * columns the database actually has. OnConfiguring captures the SQLite connection string and swaps
 * in a cache key factory. The first read of Schema runs ProbeSchema, which queries SQLite's table
 * metadata over its own connection. OnModelCreating uses that result to unmap Severity,
 * SeverityComment and BuildNumber, and SchemaModelCacheKeyFactory puts the same result into the
 * model cache key so each schema variant gets its own cached model.
 */
using Cyronor.Base.DataModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Sqlite;
using Microsoft.EntityFrameworkCore.Sqlite.Infrastructure.Internal;
using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace Cyronor.LocalData
{
    public class DuDataDbContext : DbContext
    {
        /// <summary>
        /// Decided from the database schema of this context's database; false means the
        /// BuildNumber column is unmapped.
        /// </summary>
        public bool UseBuildNumber => Schema.UseBuildNumber;

        /// <summary>
        /// The schema probe's result, read once per context. EF Core builds the model once per
        /// cache key, so the key holds it too (SchemaModelCacheKeyFactory).
        /// </summary>
        internal (bool UseSeverity, bool UseBuildNumber) Schema => _schema ??= ProbeSchema();

        private (bool, bool)? _schema;

        public DuDataDbContext(DbContextOptions<DuDataDbContext> options) : 
            base(options)
        {

        }
        private string _connectionString;

        override protected void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Only a context configured for SQLite carries this extension; otherwise
            // _connectionString stays null, and ProbeSchema never uses it because it checks
            // IsSqlite first.
            var sqliteExtension = optionsBuilder.Options.FindExtension<SqliteOptionsExtension>();
            if (sqliteExtension != null)
            {
                _connectionString = sqliteExtension.ConnectionString;
            }
            // Without this swap EF Core would cache one model per context type, so the first
            // database's column layout would be reused for every later database.
            optionsBuilder.ReplaceService<IModelCacheKeyFactory, SchemaModelCacheKeyFactory>();
            base.OnConfiguring(optionsBuilder);
        }

        override protected void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Reading Schema here runs the probe if the cache key factory has not already done so.
            var (useSeverity, useBuildNumber) = Schema;

            modelBuilder.Entity<DuMethodExpression>().HasKey(it => it.DuMethodExpressionId);
            modelBuilder.Entity<DuSystem>().HasKey(s => s.DuSystemId);
            modelBuilder.Entity<DuPackage>().HasKey(s => s.SoftwareVariantId);
            modelBuilder.Entity<DuPackage>().HasOne<DuPackageFile>(s => s.File);
            
            // When the probe says Severity is absent, unmapping both properties keeps generated
            // SQL from selecting them.
            if (!useSeverity)
            {
                modelBuilder.Entity<DuPackage>().Ignore(i => i.Severity);
                modelBuilder.Entity<DuPackage>().Ignore(i => i.SeverityComment);
            }

            if (!useBuildNumber)
            {
                modelBuilder.Entity<DuOperatingSystem>().Ignore(i => i.BuildNumber);
            }

            modelBuilder.Entity<DuSystemPackageLink>().HasKey("Id");
            modelBuilder.Entity<DUDeskFlashInstantPackage>().HasKey("ID");
            modelBuilder.Entity<DUDeskFlashInstantPackageEx>().HasKey("ID");
            // Customer is written lowercased with null stored as an empty string, and lowercased
            // again on read, so "ABC" and "abc" are both stored and matched as "abc".
            modelBuilder.Entity<DUDeskFlashInstantPackageEx>().Property(it => it.Customer)
                .HasConversion(t => t == null ? "" : t.ToLowerInvariant(), t => t.ToLowerInvariant());
            modelBuilder.Entity<DuPackageFile>().HasKey(s => s.FileName);
            
            // Links join packages to systems through SoftwareVariantId, which is also the key
            // configured for DuPackage above.
            modelBuilder.Entity<DuSystemPackageLink>().HasOne(sc => sc.Package).WithMany(c => c.PackageLinks).HasForeignKey(x => x.SoftwareVariantId);
            modelBuilder.Entity<DuOperatingSystem>().HasKey(os => os.OperatingSystemId);
            modelBuilder.Entity<DuSystem>().HasMany(s => s.Packages).WithOne(pl => pl.System);
            modelBuilder.Entity<DuSystem>().HasMany(s => s.BiosPackages).WithOne(bios => bios.System);
            modelBuilder.Entity<DuSystem>().HasOne(s => s.OperatingSystem).WithMany(os => os.Systems).HasForeignKey(s => s.OperatingSystemId);
            modelBuilder.Entity<DuPackage>().HasMany<DuMethodExpression>(p => p.Methods).WithOne(m => m.Package);
            modelBuilder.Entity<DuDeskUpdateVersion>().HasKey(x => x.Id);
            base.OnModelCreating(modelBuilder);
        }

        private (bool, bool) ProbeSchema()
        {
            bool useSeverity = false;
            bool useBuildNumber;

            // Non-SQLite providers skip probing and map every optional column.
            if (this.Database.IsSqlite())
            {
                using (var conn = new SqliteConnection(_connectionString))
                {
                    if (conn.State.Equals(ConnectionState.Closed))
                    {
                        conn.Open();
                    }

                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"SELECT COUNT(*) AS CNTREC FROM pragma_table_info('Packages') WHERE name='Severity' OR name='SoftwareVariantId';";
                        useSeverity = ((long)cmd.ExecuteScalar()) != 1;
                    }
                }
            }
            else
            {
                useSeverity = true;
            }

            if (this.Database.IsSqlite())
            {
                using (var cn = new SqliteConnection(_connectionString))
                {
                    if (cn.State.Equals(ConnectionState.Closed))
                    {
                        cn.Open();
                    }

                    using (var cmd = cn.CreateCommand())
                    {
                        // Same count rule as for Packages: BuildNumber is mapped unless exactly
                        // one of the two named OperatingSystem columns is present.
                        cmd.CommandText = @"SELECT COUNT(*) AS CNTREC FROM pragma_table_info('OperatingSystem') WHERE name='BuildNumber' OR name='OperatingSystemId';";
                        useBuildNumber = ((long)cmd.ExecuteScalar()) != 1;
                    }
                }
            }
            else
            {
                useBuildNumber = true;
            }

            return (useSeverity, useBuildNumber);
        }

        public DbSet<DuSystem> Systems { get; set; }
        public DbSet<DuPackage> Packages { get; set; }
        public DbSet<DuSystemPackageLink> SystemPackageLink { get; set; }
        public DbSet<DUDeskFlashInstantPackage> DeskFlashInstantPackages { get; set; }
        public DbSet<DUDeskFlashInstantPackageEx> DeskFlashInstantPackagesEx { get; set; }
        public DbSet<DuPackageFile> PackageFiles { get; set; }
        public DbSet<DuMethodExpression> MethodExpressions { get; set; }
        public DbSet<DuDeskUpdateVersion> DeskUpdateVersions { get; set; }
        public DbSet<DuOperatingSystem> OperatingSystem { get; set; }
    }

    /// <summary>
    /// Keys EF Core's model cache by the context type and its database's schema, so that databases
    /// with and without the optional columns each get their own model in one process.
    /// </summary>
    internal class SchemaModelCacheKeyFactory : IModelCacheKeyFactory
    {
        /// <summary>
        /// Value tuples compare by value, so contexts whose probes give the same pair share one
        /// cached model while a different pair builds a new one; other context types fall back to a
        /// key of the type alone.
        /// </summary>
        public object Create(DbContext context) =>
            context is DuDataDbContext du ? (object)(context.GetType(), du.Schema) : context.GetType();
    }
}
