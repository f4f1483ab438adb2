/*
 * Merges a second XML file into a main one. Both are loaded from paths resolved against the
 * package folder, the XmlMerge tool combines them, and the result is saved over the main file
 * while Add_Xml is left unchanged.
 */
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Tools;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Methods
{
    public class XmlMergeInstance : IMethod
    {
        private readonly ILogger _logger;

        public XmlMergeInstance(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<XmlMergeInstance>();
        }

        [MethodParameter(ExpandEnvironmentString = true)]
        public string Main_Xml { get; set; }

        [MethodParameter(ExpandEnvironmentString = true)]
        public string Add_Xml { get; set; }

        public Task<MethodResult> Run(IInstallablePackage package)
        {
            var tool = new Cyronor.Base.Tools.XmlMerge();
            try
            {
                var main = XDocument.Load(ResolvePath(Main_Xml, package.DirectoryName.Name));

                var add = XDocument.Load(ResolvePath(Add_Xml, package.DirectoryName.Name));

                // Saving comes last, so if either file is missing the main file is left untouched
                // and only the missing name is logged.
                tool.Run(main, add).Save(ResolvePath(Main_Xml, package.DirectoryName.Name));
            }
            catch (FileNotFoundException e)
            {
                this._logger.LogError($"File {e.FileName} not found");
            }

            return Task.FromResult(MethodResult.NoReboot);
        }

        private static string ResolvePath(string path, string workingDirectory)
        {
            // "main.xml" with folder "C:\pkg" gives "C:\pkg\main.xml", and a rooted path is
            // returned as is.
            if (!Path.IsPathRooted(path)) path = Path.Combine(workingDirectory, path);
            return path;
        }
    }
}
