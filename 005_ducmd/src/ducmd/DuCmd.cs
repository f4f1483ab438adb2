/*
 * Checks for a newer version before anything else, then runs the first command the options select,
 * in the order scan, install, list. When none of them is set, it prints the usage instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.CommonConfiguration;
using Cyronor.Base.Errors;

namespace ducmd
{
    /// <summary>
    /// Runs the command that the options ask for and returns the process exit code. A newer
    /// DeskUpdate version on the web stops the run with UpdateRequired, as the UI turns to its
    /// self-update instead of scanning.
    /// </summary>
    class DuCmd
    {
        private readonly IEnumerable<ICommand> _commands;
        private readonly IUpdateManager _updateManager;

        public DuCmd(IEnumerable<ICommand> commands, IUpdateManager updateManager)
        {
            _commands = commands;
            _updateManager = updateManager;
        }

        public async Task<int> Run(DuCmdOptions options)
        {
            var newVersion = await _updateManager.GetNewVersion();
            if (newVersion != null)
            {
                Console.Error.WriteLine($"DeskUpdate {newVersion.Version} is available.");
                throw ErrorCodes.UpdateRequired();
            }

            var filter = new PackageFilter(options.SelectedPackages, options.AddApps, options.AddDriver);

            if (options.Scan)
            {
                // The scan writes to the console unless /listfile names a file. That file's writer
                // is disposed when the else block ends, after Run has finished.
                if (options.ListFile == null)
                {
                    await Command<IScheduleScanCommand>().Run(Console.Out);
                }
                else
                {
                    using var writer = new StreamWriter(options.ListFile);
                    await Command<IScheduleScanCommand>().Run(writer);
                }

                return 0;
            }

            if (options.Install)
            {
                // Only install passes its command's result on as the exit code; scan and list
                // always end with 0.
                return await Command<IInstallCommand>().Run(Console.Out, filter);
            }

            if (options.List)
            {
                await Command<IListCommand>().Run(Console.Out, filter);
                return 0;
            }

            Console.WriteLine(Usage.Show());
            return 0;
        }

        /// <summary>
        /// Single throws when the registered commands hold none, or more than one, of the requested
        /// interface.
        /// </summary>
        private T Command<T>() where T : ICommand => _commands.OfType<T>().Single();
    }
}
