/*
 * Registers the XML write method; each GetInstance call gets a fresh XMLWriteInstance whose
 * parameters the base class fills.
 */
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Methods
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
}
