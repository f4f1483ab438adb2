/*
 * Registers the XML merge method; each GetInstance call gets a fresh XmlMergeInstance whose
 * parameters the base class fills.
 */
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Methods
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
}
