/*
 * Reads device, package, BIOS and update data from a local Entity Framework Core database and
 * turns failures into ErrorCodes exceptions. Each public method opens its own context from the
 * generator, runs a read query and disposes the context before returning, so no context or query
 * state is kept between calls. System identification narrows candidates in the database, filters
 * the rest in memory and ranks them by how many optional fields they pin down. BIOS lookups use
 * either the standard package set or the customer-specific one, depending on whether a customer
 * name was given at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Data;
using Cyronor.Base.DataModel;
using Cyronor.Base.Errors;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Cyronor.LocalData
{
    public class LocalDataAccess : IDataAccess
    {
        /// <summary>
        /// Used only to create a fresh context per call; contexts are never stored in fields.
        /// </summary>
        private readonly IDatabaseGenerator<DuDataDbContext> _ctxGenerator;
        private readonly ILogger<LocalDataAccess> _log;
        /// <summary>
        /// Lowercased once here so the BIOS queries compare against a lowercase value; null or
        /// empty selects the standard BIOS package set.
        /// </summary>
        private readonly string _customer;

        public DataAccessType DataAccessType { get; } = DataAccessType.Local;

        public LocalDataAccess(IDatabaseGenerator<DuDataDbContext> generator, ILogger<LocalDataAccess> log, string customer = null)
        {
            _ctxGenerator = generator;
            _log = log;
            _customer = customer?.ToLowerInvariant();
        }

        /// <summary>
        /// Scores how specific a stored system record is, with each field outranking all the lower
        /// ones combined. A record with BuildNumber and Manufacturer scores 8+2=10 and beats one
        /// with Version, Manufacturer and MarketingName, which scores 4+2+1=7.
        /// </summary>
        private int Weight(DuSystem arg)
        {
            int w = 0;

            if (arg.OperatingSystem.BuildNumber != null) w += 8;
            if (arg.OperatingSystem.Version != null) w += 4;
            if (arg.Manufacturer != null) w += 2;
            if (arg.MarketingName != null) w += 1;

            return w;
        }

        /// <summary>
        /// Returns the most specific stored system matching the reported hardware and OS, or null
        /// if none matches. A null Version, BuildNumber, Manufacturer or MarketingName in a stored
        /// record acts as a wildcard.
        /// </summary>
        public async Task<DuSystem> QuerySystemAsync(ISystemInformation info)
        {
            var start = new Stopwatch();
            try
            {
                await using (var ctx = _ctxGenerator.CreateDataContext()) {
                    var query = ctx.Systems.Where(x => x.Board == info.Board);

                    // The context's UseBuildNumber flag decides whether BuildNumber takes part in
                    // matching; when off, records differing only in build number all remain
                    // candidates.
                    query = ctx.UseBuildNumber ? query.Where(
                        x => x.Board == info.Board &&
                             x.OperatingSystem.Name == info.OS &&
                             x.OperatingSystem.Architecture == info.Architecture &&
                             (x.OperatingSystem.Version == null ||
                              x.OperatingSystem.Version == info.Version) && (
                                 x.OperatingSystem.BuildNumber == null ||
                                 x.OperatingSystem.BuildNumber == info.BuildNumber)
                        ) : query.Where(
                        x => x.Board == info.Board &&
                             x.OperatingSystem.Name == info.OS &&
                             x.OperatingSystem.Architecture == info.Architecture &&
                             (x.OperatingSystem.Version == null ||
                              x.OperatingSystem.Version == info.Version));

                    // The Manufacturer and MarketingName checks run in memory after ToListAsync,
                    // using case-insensitive invariant comparison. OrderByDescending is stable, so
                    // records with equal weight keep the order the database returned.
                    var candidates = (await query
                        .Include(x => x.OperatingSystem)
                        .Include(x => x.Packages).ThenInclude(y => y.Package).ThenInclude(z => z.Methods)
                        .Include(x => x.Packages).ThenInclude(y => y.Package).ThenInclude(z => z.File)
                        .AsNoTracking()
                        .ToListAsync().ConfigureAwait(false)).Where(x =>
                            (x.Manufacturer == null || String.Compare(x.Manufacturer, info.Manufacturer,
                                 StringComparison.InvariantCultureIgnoreCase) == 0) &&
                            (x.MarketingName == null || String.Compare(x.MarketingName, info.MarketingName,
                                 StringComparison.InvariantCultureIgnoreCase) == 0))
                        .OrderByDescending(Weight).ToImmutableList();

                    foreach (DuSystem candidate in candidates)
                        _log.LogInformation("Found system {System} with {Weight}", candidate,
                            Weight(candidate));

                    DuSystem result = candidates.FirstOrDefault();

                    if (result != null)
                        _log.LogInformation("Identified system {SystemHardwareId}", result.HardwareId);
                    else
                        _log.LogInformation("System could not be identified");

                    // The stopwatch is started only here on the success path; when an exception is
                    // thrown, the finally block sees it not running and logs no timing.
                    start.Start();
                    return result;
                }
            }
            catch (Exception e)
            {
                _log.LogError(e,"Exception occurred in QuerySystemsAsync while accessing database");
                // Any failure, including from context creation, is logged and rethrown as the
                // FailedFindSystem error wrapping the cause.
                throw ErrorCodes.FailedFindSystem(e);
            }
            finally
            {
                if (start.IsRunning)
                {
                    start.Stop();
                    _log.LogInformation("Setting up system information took {StartElapsedMilliseconds}s",start.ElapsedMilliseconds/1000.0);
                }
            }
        }

        public async Task<IEnumerable<DuSystemBase>> QueryAllSystemsAsync()
        {
            // The context is created before the try, so an exception while creating it reaches the
            // caller unwrapped; the same holds in the next two methods.
            await using var ctx = _ctxGenerator.CreateDataContext();
            try
            {
                var systems = await ctx.Systems.Include(x => x.OperatingSystem).AsNoTracking().ToListAsync();

                return systems;
            }
            catch (Exception e)
            {
                _log.LogError(e, "Exception occurred in QuerySystemsAsync while accessing database");
                throw ErrorCodes.FailedToRetrieveSystemList(e);
            }
        }

        public async Task<IEnumerable<DuSystem>> QuerySelectedSystemsWithPackagesAsync(IEnumerable<Guid> systemsGuids)
        {
            await using var ctx = _ctxGenerator.CreateDataContext();
            try
            {
                // Guids with no stored system are simply absent from the result, and an empty guid
                // list yields an empty list.
                var systems =
                    await ctx.Systems
                     .Where(s => systemsGuids.Contains(s.DuSystemId))
                     .Include(x => x.OperatingSystem)
                     .Include(x => x.Packages).ThenInclude(y => y.Package).ThenInclude(z => z.Methods)
                     .Include(x => x.Packages).ThenInclude(y => y.Package).ThenInclude(z => z.File)
                     .AsNoTracking().ToListAsync();

                return systems;
            }
            catch (Exception e)
            {
                _log.LogError(e, "Exception occurred in QuerySelectedSystemsWithPackages while accessing database");
                throw ErrorCodes.FailedToRetrieveSystemDetails(e);
            }
        }

        public async Task<DuPackage> QueryPackageAsync(string id)
        {
            await using var ctx = _ctxGenerator.CreateDataContext();
            try
            {
                // Returns null when no package has this SoftwareVariantId, and the first one the
                // database returns if several do.
                var package = await ctx.Packages.Where(x => x.SoftwareVariantId == id)
                    .Include(x => x.File)
                    .Include(z => z.Methods).AsNoTracking()
                    .FirstOrDefaultAsync();

                return package;
            }
            catch (Exception e)
            {
                _log.LogError(e, "Exception occurred in QueryPackage while accessing database");
                throw ErrorCodes.FailedToRetrievePackageData(id, e);
            }
        }

        /// <summary>
        /// A null date becomes DateTime.MinValue, so with the strict BuildDate comparison every
        /// package of the system's hardware is returned. An unknown system id gives an empty
        /// sequence rather than an error.
        /// </summary>
        public async Task<IEnumerable<DUDeskFlashInstantPackage>> QueryBiosPackages(Guid systemId, DateTime? date)
        {
            return await WithGenerator(
                async ctx =>
                {
                    // SingleOrDefaultAsync throws if two systems share the id; WithGenerator turns
                    // that into FailedToQueryBios.
                    var system = await ctx.Systems.SingleOrDefaultAsync(it => it.DuSystemId == systemId);
                    if (system == null) return Array.Empty<DUDeskFlashInstantPackage>();
                    return await GetOrderedBiosPackages(ctx, system.HardwareId, date ?? DateTime.MinValue);
                }, e => throw ErrorCodes.FailedToQueryBios(e));
        }

        public async Task<DUDeskFlashInstantPackage> QueryBiosUpdatePackage(Guid hardwareId, DateTime date, string smBiosVersion)
        {
            return await WithGenerator(
                async ctx =>
                {
                    // Smallest BIOS-id prefix test first: with smBiosVersion set, a package is
                    // kept only if VersionMajor starts with that version's first character or
                    // VersionMinor is not an empty string. An empty smBiosVersion keeps every
                    // package, as a missing one does.
                    var sorted = (await GetOrderedBiosPackages(ctx, hardwareId, date)).Where(it =>
                        string.IsNullOrEmpty(smBiosVersion) || it.VersionMajor?.StartsWith(smBiosVersion.Substring(0, 1)) == true || it.VersionMinor != "").ToArray();
                    // Returns null when no package was built after the date or all were filtered
                    // out.
                    if (!sorted.Any()) return null;
                    // The list is ordered by ascending BuildDate, and selection walks forward from
                    // the oldest package. It moves to a later package whenever the currently
                    // selected one's BupInfoCurBiosId is at least that package's BupInfoMinBiosId.
                    // For example, if the selected package has CurBiosId 5, a next package with
                    // MinBiosId 4 is taken. A following package with MinBiosId 9 is then skipped
                    // if the new selection's CurBiosId is 6, while later packages are still
                    // checked.
                    var selected = sorted[0];
                    for (var i = 1; i < sorted.Length; i++)
                    {
                        if (selected.BupInfoCurBiosId >= sorted[i].BupInfoMinBiosId)
                            selected = sorted[i];
                    }

                    return selected;
                },
                e => throw ErrorCodes.FailedToQueryBios(e));

        }

        /// <summary>
        /// Returns packages for the hardware built strictly after startDate, oldest first. In
        /// customer mode the extended rows are filtered by the lowercased customer and converted
        /// with ToStandardPackage, so callers see one type in both modes.
        /// </summary>
        private async Task<IEnumerable<DUDeskFlashInstantPackage>> GetOrderedBiosPackages(DuDataDbContext ctx, Guid hardwareId, DateTime startDate)
        {

            return string.IsNullOrEmpty(_customer)
                ? await ctx.DeskFlashInstantPackages.Where(it => it.HardwareID == hardwareId).Where(it => it.BuildDate > startDate)
                .OrderBy(it => it.BuildDate).ToEnumerableAsync()
                : (await ctx.DeskFlashInstantPackagesEx.Where(it => _customer == it.Customer)
                    .Where(it => it.HardwareID == hardwareId).Where(it => it.BuildDate > startDate)
                    .OrderBy(it => it.BuildDate).ToEnumerableAsync()).Select(it => it.ToStandardPackage());
        }

        public async Task<IEnumerable<DuOperatingSystem>> QueryOperatingSystems()
        {
            return await WithGenerator(
                async ctx => await ctx.OperatingSystem.ToEnumerableAsync(),
                e => throw ErrorCodes.FailedQueryOperatingSystems());
        }

        /// <summary>
        /// Creates the context inside the try, so creation errors also go to onError. The context
        /// is disposed once the action's task completes, so actions must materialize their results
        /// before returning. All callers pass error handlers that throw, so every failure surfaces
        /// as a domain error.
        /// </summary>
        private async Task<T> WithGenerator<T>(Func<DuDataDbContext, Task<T>> action, Func<Exception, T> onError)
        {
            try
            {
                await using var ctx = _ctxGenerator.CreateDataContext();
                return await action(ctx);
            }
            catch (Exception e)
            {
                return onError(e);
            }
        }

        public async Task<DuDeskUpdateVersion> QueryForDeskUpdateVersionAsync(string version)
        {
            return await WithGenerator(async ctx =>
            {
                // If no row has this version string, versionDate is the default value of
                // VersionDate's type, which widens the next query's date filter.
                var versionDate = await ctx.DeskUpdateVersions
                    .Where(x => x.Version == version)
                    .Select(x => x.VersionDate)
                    .FirstOrDefaultAsync();

                // Returns the newest version dated on or after the given one. If the given version
                // is itself the newest, it comes back unchanged; otherwise a later row is returned
                // with both packages loaded.
                return await ctx.DeskUpdateVersions
                    .Where(x => x.VersionDate >= versionDate)
                    .Include(x => x.UpdateInstantPackage)
                    .Include(x => x.UpdateSetupPackage)
                    .OrderByDescending(x => x.VersionDate)
                    .FirstOrDefaultAsync();
            },
                e => throw ErrorCodes.FailedToRetrieveNewestVersionOfDeskUpdate(e));
        }

        public async Task<DUDeskFlashInstantPackage> QueryBiosPackages(Guid biosId)
        {
            // The cast gives both branches of the conditional one type. The customer branch
            // matches the stored lowercased customer, and the row is returned without the
            // ToStandardPackage conversion used in GetOrderedBiosPackages.
            return await WithGenerator(async ctx => string.IsNullOrEmpty(_customer)
                    ? await ctx.DeskFlashInstantPackages.Where(x => x.SoftwareID == biosId).FirstOrDefaultAsync()
                    : (DUDeskFlashInstantPackage)await ctx.DeskFlashInstantPackagesEx.Where(x => x.SoftwareID == biosId)
                        .Where(x => x.Customer == _customer).FirstOrDefaultAsync(),
                    _ => throw ErrorCodes.FailedToQueryBios());
        }

        /// <summary>
        /// Always reports false with an already completed task, without touching the database.
        /// </summary>
        public Task<bool> IsLoggingRequiredAsync() => Task.FromResult(false);
    }
}
