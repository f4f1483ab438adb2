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
        ///  Context options to be is build.
        /// </summary>
        private readonly DbContextOptions<DuDataDbContext> _dbDebugContextOptions;

        /// <summary>
        ///  File path to the forked sql lite db.
        /// </summary>
        private readonly string _sqlLiteFilePath;

        /// <summary>
        /// Create a database that is replaced by a fresh copy of the input file.
        /// </summary>
        /// <param name="dbFile"> file to be copied and forked </param>
        /// <param name="cacheFolder"> where the forked db will be placed </param>
        public DatabaseGenerator(string dbFile, string cacheFolder)
        {
            // The copy goes into the parent of cacheFolder, not inside it: Path.GetDirectoryName
            // drops the last segment, so "C:\a\cache" puts the file in "C:\a".
            _sqlLiteFilePath = Path.Combine(Path.GetDirectoryName(cacheFolder), Path.GetFileName(dbFile));
            // Clearing the attributes first lets a read-only copy left by an earlier run be
            // deleted, since File.Delete throws on read-only files.
            if (File.Exists(_sqlLiteFilePath))
            {
                // force read / write access.
                File.SetAttributes(_sqlLiteFilePath, FileAttributes.Normal);
                File.Delete(_sqlLiteFilePath);
            }

            // create a new db every time
            File.Copy(dbFile, _sqlLiteFilePath, true);

            // Every context made from these options opens the forked copy, so writes never touch
            // the input file.
            _dbDebugContextOptions = new DbContextOptionsBuilder<DuDataDbContext>().UseSqlite($"Data Source={_sqlLiteFilePath}")
                .Options;
        }

        /// <summary>
        /// Create a context of the db.
        /// </summary>
        /// <returns> Db context of the sql lite db </returns>
        public DuDataDbContext CreateDataContext()
        {
            // Each call returns a new context; the caller owns it and must dispose it.
            return new DuDataDbContext(_dbDebugContextOptions);
        }
    }
}
