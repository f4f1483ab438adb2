/*
 * Method entry of a package, holding a condition string and a methods string, with a
 * back-reference to the owning package.
 */
using Newtonsoft.Json;

namespace Cyronor.Base.DataModel
{
    [JsonObject(IsReference = true)]
    public class DuMethodExpression
    {
        public long DuMethodExpressionId { get; set; }
        public string Condition { get; set; }
        public string Methods { get; set; }
        public virtual DuPackage Package { get; set; }
    }
}
