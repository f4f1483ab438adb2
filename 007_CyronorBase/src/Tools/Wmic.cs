/*
 * Reads one property of a WMI class as a string. It first tries an in-process WMI query, and if
 * that throws it runs the wmic command line and parses its output.
 */
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace Cyronor.Base.Tools
{
    public class Wmic : IWmic
    {
        private readonly ILogger<Wmic> _log;
        private readonly IProcessHelper _processHelper;

        public Wmic(ILogger<Wmic> log, IProcessHelper processHelper)
        {
            _log = log;
            _processHelper = processHelper;
        }

        public string Query(string className, string name)
        {
            try
            {
                // Any exception here, including a missing object or value, leads to the
                // command-line fallback.
                return QueryDirect(className, name);
            }
            catch (Exception ex)
            {
                _log.LogInformation($"Failed to query direct wmi: {ex.Message}");
                return QueryWmic(className, name);
            }
        }

        private string QueryWmic(string className, string name)
        {
            // Only these four classes have short aliases; other class names are passed to wmic
            // unchanged.
            var alias = className.ToUpperInvariant() switch
            {
                "WIN32_OPERATINGSYSTEM" => "OS",
                "WIN32_BASEBOARD" => "BASEBOARD",
                "WIN32_COMPUTERSYSTEM" => "COMPUTERSYSTEM",
                "WIN32_BIOS" => "BIOS",
                _ => className
            };
            // With /format:value, wmic prints lines of the form Name=Value.
            var args = $"{alias} get {name} /format:value";
            // Blocks the calling thread until the process ends; a non-zero exit code is turned
            // into an exception.
            var (status, result, _) = _processHelper.RunWithResult("wmic", args, ".").GetAwaiter().GetResult();
            if (status != 0)
            {
                throw new Exception($"WMIC {args} returned {status}");
            }

            // Blank lines are dropped and each line is split at its first '=' only, so a value
            // containing '=' stays whole; keys are compared case-insensitively, so for name
            // "version" the line "Version=10.0.1" yields "10.0.1".
            var keyPair = new Regex("\\r?\\n")
            .Split(result.Trim())
            .Where(it => !string.IsNullOrEmpty(it))
            .Select(it => it.Split(new[] { '=' }, 2))
            .Where(it => it[0].ToLowerInvariant() == name.ToLowerInvariant())
            .Select(it => it[1]).FirstOrDefault();

            if (keyPair is null)
            {
                throw new Exception("No return value");
            }

            return keyPair;
        }

        private string QueryDirect(string className, string name)
        {
            var query = $"SELECT {name} FROM {className}";
            _log.LogDebug($"Running query '{query}'");
            using var searcher = new ManagementObjectSearcher(query);
            using var results = searcher.Get();

            foreach (ManagementBaseObject obj in results)
            {
                // Only the first returned object is read; a property that is not a string becomes
                // null through the as cast.
                return obj[name] as string;
            }

            // No objects at all throws, which makes Query try wmic.
            throw new Exception("No such value");
        }
    }
}
