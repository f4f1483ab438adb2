/*
 * Registers the application method. Each GetInstance call gets a fresh ApplicationInstance that
 * shares this class's process helper and package exception map; the base class then fills its
 * parameters from the entry arguments.
 */
using System.Collections.Immutable;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Methods
{
    public class Application : MethodClass<ApplicationInstance>
    {
        private readonly ImmutableDictionary<string, PackageException> _exceptions;
        private readonly IProcessHelper _processHelper;

        public Application(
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
            return new ApplicationInstance(_loggerFactory, _processHelper, _exceptions);
        }
    }
}
