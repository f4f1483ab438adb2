/*
 * Writes a value into an XML file at an XPath location. The file is loaded and passed with XPath
 * and Value to the XmlWrite tool, and the document the tool returns is saved over the same file.
 */
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Tools;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Methods
{
    public class XMLWriteInstance : IMethod
    {
        private readonly ILogger _logger;

        public XMLWriteInstance(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<XMLWriteInstance>();
        }

        [MethodParameter(ExpandEnvironmentString = true)]
        public string File { get; set; }

        [MethodParameter]
        public string XPath { get; set; }

        [MethodParameter]
        public string Value { get; set; }

        /// <summary>
        /// A missing file is only logged; the step returns NoReboot either way.
        /// </summary>
        public Task<MethodResult> Run(IInstallablePackage package)
        {
            var tool = new XmlWrite();
            // The joined path is stored back into File, so later runs of this instance reuse the
            // rooted path.
            if (!Path.IsPathRooted(this.File))
                this.File = Path.Combine(package.DirectoryName.Name, this.File);
            // Only FileNotFoundException is caught, so a missing directory or malformed XML still
            // throws out of Run.
            try
            {
                var main = XDocument.Load(this.File);
                tool.Run(main, XPath, Value).Save(this.File);
            }
            catch (FileNotFoundException)
            {
                this._logger.LogError($"File {this.File} not found");
            }

            return Task.FromResult(MethodResult.NoReboot);
        }
    }
}
