/*
 * Pairs a method class with its instance type: XmlMerge hands out a new XmlMergeInstance per
 * CreateNewObject call, and each instance creates its own logger, categorised by XmlMergeInstance,
 * from the shared factory.
 */
using System;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.LoggingMethods
{
    public class XmlMerge : MethodClass<XmlMergeInstance>
    {
        public XmlMerge(ILoggerFactory loggerFactory) : base(loggerFactory)
        {
        }

        protected override IMethod CreateNewObject()
        {
            return new XmlMergeInstance(_loggerFactory);
        }
    }

    public class XmlMergeInstance : IMethod
    {
        private readonly ILogger _logger;

        public XmlMergeInstance(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<XmlMergeInstance>();
        }

        public Task<MethodResult> Run(IInstallablePackage package)
        {
            throw new NotImplementedException();
        }
    }
}
