/*
 * Walks the arguments once, left to right, setting options as each switch is met. /projectdb and
 * /pkgfolder are held back and turned into a single local data source after the loop, once both
 * are known. Each switch may appear only once, and an unknown switch or a missing value throws an
 * error code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyronor.Base.Abstractions;
using Cyronor.Base.CommonConfiguration;
using Cyronor.Base.Errors;

namespace ducmd
{
    /// <summary>
    /// Applies the command line (Usage's switches, case-insensitive) to the options read from the
    /// configuration. A switch with a value takes the next argument; /pack takes its list after a
    /// colon. The options that Usage does not show are spelled as their option names.
    /// </summary>
    static class CommandLineParser
    {
        public static void ProcessCommandLine(string[] args, DuCmdOptions options)
        {
            var seen = new HashSet<string>();
            string projectDb = null;
            string packageFolder = null;

            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                // Only /pack reads the text after the first colon; for any other switch that text
                // is cut off, so "/list:x" counts as /list. A colon at position 0 is not taken as
                // a separator.
                var colon = arg.IndexOf(':');
                var name = (colon > 0 ? arg.Substring(0, colon) : arg).ToLowerInvariant();
                // /help and /? share one key, so giving both throws just like giving one of them
                // twice. Values taken by Value() are skipped by the loop and never checked here.
                if (!seen.Add(name == "/help" ? "/?" : name))
                {
                    throw ErrorCodes.OptionMayBeSetOnlyOnce(name);
                }

                // Consumes the next argument by advancing the loop's own index. For "/projectdb
                // x.db /list", i goes from 0 to 1 here and the loop then moves on to 2, so x.db is
                // never read as a switch.
                string Value()
                {
                    if (i + 1 >= args.Length)
                    {
                        throw name == "/sppwd"
                            ? (Exception)ErrorCodes.SppwdRequiresAnArgument()
                            : ErrorCodes.MissingParameterForOption(name);
                    }

                    return args[++i];
                }

                switch (name)
                {
                    case "/?":
                    case "/help": options.ShowHelp = true; break;
                    case "/app": options.AddApps = true; break;
                    case "/drv": options.AddDriver = true; break;
                    case "/arb": options.AllowReboot = true; break;
                    case "/e": options.ListErrorCodes = true; break;
                    case "/ibat": options.IgnoreBattery = true; break;
                    case "/install": options.Install = true; break;
                    case "/list": options.List = true; break;
                    case "/nobios": options.NoBios = true; break;
                    case "/sbu": options.SilentBiosUpdate = true; break;
                    case "/web": options.Web = true; break;
                    case "/x": options.ReturnCodeForReboot = 300; break;
                    case "/scan": options.Scan = true; break;
                    case "/uninstall": options.Uninstall = true; break;
                    case "/startinstallationupdate": options.StartInstallationUpdate = true; break;
                    case "/finishinstallationupdate": options.FinishInstallationUpdate = true; break;
                    case "/pack":
                        // Both "/pack" and "/pack:" throw. The list is split on commas without
                        // trimming or dropping empty entries, so "/pack:a,,b" selects a, an empty
                        // key and b.
                        var packages = colon > 0 ? arg.Substring(colon + 1) : "";
                        if (packages.Length == 0)
                        {
                            throw ErrorCodes.MissingParameterForOption(name);
                        }

                        options.SelectedPackages = packages.Split(',').ToList();
                        break;
                    case "/projectdb": projectDb = Value(); break;
                    case "/pkgfolder": packageFolder = Value(); break;
                    case "/sppwd": options.ProxyPassword = Value(); break;
                    case "/installdriver": options.InstallDriver = Value(); break;
                    case "/listfile": options.ListFile = Value(); break;
                    case "/schedulescan": options.ScheduleScan = Parse<ScheduleScanType>(Value()); break;
                    case "/scheduleinterval": options.ScheduleInterval = Parse<AutoUpdateCheckInterval>(Value()); break;
                    default:
                        throw ErrorCodes.UnknownCommandLineOption(arg);
                }
            }

            // Checked after the loop, so the two switches may come in either order. /projectdb
            // alone is enough and leaves ProjectFolder null.
            if (packageFolder != null && projectDb == null)
            {
                throw ErrorCodes.MissingOption("/projectdb");
            }

            if (projectDb != null)
            {
                // Replaces whatever local data sources the configuration held with this one
                // enabled entry, named after the database path.
                options.LocalDataSources = new[]
                {
                    new LocalDataSourceDescription
                    {
                        DisplayName = projectDb,
                        Enabled = true,
                        ProjectDb = projectDb,
                        ProjectFolder = packageFolder,
                    }
                };
            }
        }

        private static T Parse<T>(string value) where T : struct
        {
            // TryParse ignores case and also accepts numbers, so "7" parses even when no member
            // has that value; IsDefined rejects such results.
            if (!Enum.TryParse<T>(value, true, out var result) || !Enum.IsDefined(typeof(T), result))
            {
                throw ErrorCodes.IllegalParameter(value);
            }

            return result;
        }
    }
}
