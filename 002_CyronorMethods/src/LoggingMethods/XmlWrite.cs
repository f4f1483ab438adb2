/*
 * Pairs a method class with its instance type: XMLWrite hands out a new XMLWriteInstance per
 * CreateNewObject call, and each instance creates its own logger, categorised by XMLWriteInstance,
 * from the shared factory.
 */
using System;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.LoggingMethods
{
    public class XMLWrite : MethodClass<XMLWriteInstance>
    {
        public XMLWrite(ILoggerFactory loggerFactory) : base(loggerFactory)
        {
        }

        protected override IMethod CreateNewObject()
        {
            return new XMLWriteInstance(_loggerFactory);
        }
    }

    public class XMLWriteInstance : IMethod
    {
        private readonly ILogger _logger;

        public XMLWriteInstance(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<XMLWriteInstance>();
        }

        public Task<MethodResult> Run(IInstallablePackage package)
        {
            throw new NotImplementedException();
        }
    }
}
