/*
 * Supplies ApplicationInstance objects: each CreateNewObject call builds a new instance from the
 * logger factory held by the base class.
 */
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.LoggingMethods
{
    public class Application : MethodClass<ApplicationInstance>
    {
        public Application(ILoggerFactory loggerFactory) : base(loggerFactory)
        {
        }

        protected override IMethod CreateNewObject()
        {
            return new ApplicationInstance(_loggerFactory);
        }
    }
}
