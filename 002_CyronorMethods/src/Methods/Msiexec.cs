/*
 * Registers the msiexec method. Each GetInstance call gets a fresh MsiexecInstance that shares the
 * process helper and package exception map, and the base class fills its parameters from the entry
 * arguments.
 */
using System.Collections.Immutable;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Methods
{
    internal class Msiexec : MethodClass<MsiexecInstance>
    {
        private readonly ImmutableDictionary<string, PackageException> _exceptions;
        private readonly IProcessHelper _processHelper;

        public Msiexec(
            ILoggerFactory loggerFactory,
            IProcessHelper processHelper,
            IFileFinder fileFinder,
            ImmutableDictionary<string, PackageException> exceptions) : base(loggerFactory)
        {
            _processHelper = processHelper;
            _exceptions = exceptions;
        }

        protected override IMethod CreateNewObject()
        {
            return new MsiexecInstance(_loggerFactory, _processHelper, _exceptions);
        }
    }
}
