/*
 * Named step with an order and string arguments. Because this is a struct, copies share the same
 * Arguments dictionary.
 */
using System.Collections.Generic;

namespace Cyronor.Base.Abstractions
{
    public struct MethodEntry
    {
        public int Order { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Arguments { get; set; }
    }
}
