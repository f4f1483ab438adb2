/*
 * Supplies a method factory whose methods install nothing: each one writes its entry and the
 * package folder to the console and returns NoReboot. Create and the nested LogOnly type share
 * nothing beyond the logger factory.
 */
using System;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataAdapter;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods
{
    public class LoggingMethodFactory : IMethodFactory
    {
        private readonly ILoggerFactory _loggerFactory;

        public LoggingMethodFactory(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public IMethod Create(MethodEntry entry)
        {
            // Every entry becomes a LogOnly, whatever its name or arguments, so no name lookup or
            // argument check happens and an unknown method name never fails here.
            return new LogOnly(entry, _loggerFactory.CreateLogger<LogOnly>());
        }

        private class LogOnly : IMethod
        {
            private readonly MethodEntry _entry;
            private readonly ILogger<LogOnly> _log;

            public LogOnly(MethodEntry entry, ILogger<LogOnly> log)
            {
                _entry = entry;
                _log = log;
            }

            /// <summary>
            /// Always reports MethodResult.NoReboot, so a run through this factory never asks for a
            /// restart.
            /// </summary>
            public Task<MethodResult> Run(IInstallablePackage package)
            {
                using (package.DirectoryName)
                {
                    Console.WriteLine($"Running {_entry.Format()} at {package.DirectoryName}");
                    return Task.FromResult(MethodResult.NoReboot);
                }
            }
        }

    }
}
