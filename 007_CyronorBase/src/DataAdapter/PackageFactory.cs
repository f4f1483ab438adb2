/*
 * Builds an IPackage from a DuPackage by parsing its condition strings and method lists. For each
 * method group, the condition is parsed and the JSON MethodEntry array is deserialized, and the
 * group is built. All the groups are then built together into one IMethod.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataAdapter.Data;
using Cyronor.Base.DataModel;

using Newtonsoft.Json;

using System.Linq;

namespace Cyronor.Base.DataAdapter
{
    public class PackageFactory
    {
        public PackageFactory(IConditionParser parser, IMethodBuilder methodBuilder)
        {
            _conditionParser = parser;
            _methodBuilder = methodBuilder;
        }

        readonly IConditionParser _conditionParser;
        readonly IMethodBuilder _methodBuilder;

        public IPackage Create(DuPackage package)
        {
            var methods = _methodBuilder.Build
            (
                package.Methods.Select(it => _methodBuilder.Build(_conditionParser.Parse(it.Condition),
                    JsonConvert.DeserializeObject<MethodEntry[]>(it.Methods))).ToArray()
            );

            // A null File makes PackageFile throw ArgumentNullException before
            // package.File.FileSize is read, because arguments evaluate left to right; a null
            // description becomes an empty string.
            return new Package(package.SoftwareVariantId, package.SoftwarePoolId, package.DisplayName, package.Version,
                package.ParentSoftwareVariantId, package.Class, package.Description ?? "", package.RebootAfter, package.RebootBefore,
                _conditionParser.Parse(package.InstallCheck), _conditionParser.Parse(package.Condition),
                new PackageFile(package.File), package.Order, package.PciIdLists, methods, package.File.FileSize,
                package.Severity, package.SeverityComment);
        }
    }
}
