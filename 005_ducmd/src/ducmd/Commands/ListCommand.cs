/*
 * Lists installable packages: it identifies the system, letting that step write to the same
 * writer, gets the packages for it, applies the filter and prints one line per remaining package,
 * or a single notice when none remain. A missing system ends the command with an exception instead
 * of output.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Cyronor.Base.Abstractions;
using System.IO;
using System.Collections.Generic;

namespace ducmd.Commands {

    class ListCommand : IListCommand {
        private readonly ISystemReader _systemReader;
        private readonly IDriverList _driverList;

        public ListCommand(
            IDriverList driverList,
            ISystemReader systemReader
        ) {
            _systemReader = systemReader;
            _driverList = driverList;
        }

        public async Task Run(TextWriter outStream, IPackageFilter packageFilter) {
            var system = await _systemReader.Read(outStream);
            if (system == null) {
                throw Cyronor.Base.Errors.ErrorCodes.SystemNotFound();
            }

            List<IPackageNode> packages = (await _driverList.List(system)).ToList();
            var filteredPackages = (await packageFilter.Filter(packages)).ToList();
            if (filteredPackages.Count > 0) {
                await outStream.WriteLineAsync("Installable packages:");
                foreach (var item in filteredPackages) {
                    // The ID column is computed by PackageFilter.Key rather than read from a
                    // package property.
                    string key = PackageFilter.Key(item);

                    await outStream.WriteLineAsync($"     [ID] {key} - {item.DisplayName},  [version] {item.Version}");
                }
            }
            else {
                await outStream.WriteLineAsync("No update available");
            }
        }
    }
}
