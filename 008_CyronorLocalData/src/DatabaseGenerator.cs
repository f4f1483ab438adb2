using Cyronor.Base.Abstractions;
using Microsoft.EntityFrameworkCore;
using System.IO;

namespace Cyronor.LocalData
{
    /// <summary>
    ///  This class will create a sqlLite db next to the cache folder, forked from the input file.
    /// </summary>
    public class DatabaseGenerator : IDatabaseGenerator<DuDataDbContext>
    {
        /// <summary>
        ///  Options for every context this generator creates.
        /// </summary>
        private readonly DbContextOptions<DuDataDbContext> _contextOptions;

        /// <summary>
        ///  File path to the forked SQLite db.
        /// </summary>
        private readonly string _sqliteFilePath;

        /// <summary>
        /// Create a database that is replaced by a fresh copy of the input file.
        /// </summary>
        /// <param name="dbFile"> file to be copied and forked </param>
        /// <param name="cacheFolder"> where the forked db will be placed </param>
        public DatabaseGenerator(string dbFile, string cacheFolder)
        {
            // The copy goes into the parent of cacheFolder, not inside it: Path.GetDirectoryName
            // drops the last segment, so "C:\a\cache" puts the file in "C:\a".
            _sqliteFilePath = Path.Combine(Path.GetDirectoryName(cacheFolder), Path.GetFileName(dbFile));
            // Clearing the attributes first lets a read-only copy left by an earlier run be
            // deleted, since File.Delete throws on read-only files.
            if (File.Exists(_sqliteFilePath))
            {
                // force read / write access.
                File.SetAttributes(_sqliteFilePath, FileAttributes.Normal);
                File.Delete(_sqliteFilePath);
            }

            // create a new db every time
            File.Copy(dbFile, _sqliteFilePath, true);

            // Every context made from these options opens the forked copy, so writes never touch
            // the input file.
            _contextOptions = new DbContextOptionsBuilder<DuDataDbContext>().UseSqlite($"Data Source={_sqliteFilePath}")
                .Options;
        }

        /// <summary>
        /// Create a context of the db.
        /// </summary>
        /// <returns> Db context of the SQLite db </returns>
        public DuDataDbContext CreateDataContext()
        {
            // Each call returns a new context; the caller owns it and must dispose it.
            return new DuDataDbContext(_contextOptions);
        }
    }
}
