/*
 * Tests LocalDataAccess against a sample database built in a fresh temp folder, checking which
 * stored system matches a machine description as the description is narrowed. A second test checks
 * that LocalPackageFinder can be loaded repeatedly and completes each time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataModel;
using Cyronor.Base.Tools;
using Cyronor.LocalData;
using Microsoft.Extensions.Logging.Abstractions;
using SampleProject;
using Xunit;

namespace DeskUpdate.Tests
{
    public class LocalDataAccessTests
    {
        [Fact]
        public async Task The_most_specific_matching_system_wins()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each run gets its own folder.
            // The finally block deletes it recursively.
            var folder = Path.Combine(Path.GetTempPath(), "lda-" + Guid.NewGuid().ToString("N"));
            try
            {
                var db = Sample.Create(folder);
                using (var ctx = Sample.Open(db))
                {
                    var os = ctx.OperatingSystem.Single();
                    var versioned = new DuOperatingSystem { Name = "W10", Architecture = "AMD64", Version = "22H2" };
                    // The stored manufacturer is lower-case, while the query below is capitalised.
                    ctx.Systems.Add(new DuSystem { DuSystemId = Guid.NewGuid(), Board = Sample.Board, OperatingSystem = os, Manufacturer = "pelvitia", ProductName = "by manufacturer" });
                    ctx.Systems.Add(new DuSystem { DuSystemId = Guid.NewGuid(), Board = Sample.Board, OperatingSystem = versioned, MarketingName = "Desk 100", ProductName = "by version" });
                    ctx.Systems.Add(new DuSystem { DuSystemId = Guid.NewGuid(), Board = Sample.Board, OperatingSystem = versioned, Manufacturer = "Other", ProductName = "other maker" });
                    // Same board and OS name, but the stored build 22000 differs from the query's
                    // 19045.
                    ctx.Systems.Add(new DuSystem { DuSystemId = Guid.NewGuid(), Board = Sample.Board, ProductName = "other build",
                        OperatingSystem = new DuOperatingSystem { Name = "W10", Architecture = "AMD64", BuildNumber = "22000" } });
                    ctx.SaveChanges();
                }

                // The generator reads the sample database and uses its own cache folder under the
                // temp folder.
                var access = new LocalDataAccess(new DatabaseGenerator(db, Directory.CreateDirectory(Path.Combine(folder, "work", "cache")).FullName), NullLogger<LocalDataAccess>.Instance);
                var info = new SystemInformationEx { Board = Sample.Board, OS = "W10", Architecture = "AMD64", Version = "22H2", BuildNumber = "19045", Manufacturer = "Pelvitia", MarketingName = "Desk 100" };

                // With 22H2, "by version" wins. "other maker" has the wrong manufacturer and
                // "other build" the wrong build.
                Assert.Equal("by version", (await access.QuerySystemAsync(info)).ProductName);
                info.Version = "21H2";
                // At 21H2 the versioned OS no longer matches, so the system on the sample's
                // unversioned OS wins.
                Assert.Equal("by manufacturer", (await access.QuerySystemAsync(info)).ProductName);
                info.Architecture = "x86";
                // No stored system has x86, so the lookup returns null rather than throwing.
                Assert.Null(await access.QuerySystemAsync(info));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task Each_load_of_the_package_finder_runs()
        {
            var files = new DuFileFactory(NullLogger<DuFile>.Instance);
            // The finder gets the temp path with an empty package list.
            var finder = new LocalPackageFinder(new FileSystem(files), Path.GetTempPath(), files, new Sleeper(), NullLogger<LocalPackageFinder>.Instance, null, false);
            for (var i = 0; i < 2; i++)
            {
                // Timeout throws if a load never completes. The second pass checks that a finder
                // that has already loaded runs again.
                Assert.Empty(await finder.Load(new IBasePackage[0], CancellationToken.None, null).ToList().Timeout(TimeSpan.FromSeconds(10)));
            }
        }
    }
}
