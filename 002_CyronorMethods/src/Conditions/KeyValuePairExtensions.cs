using System.Collections.Generic;

namespace Cyronor.Methods.Conditions
{
    /// <summary>
    /// net48 has no KeyValuePair.Deconstruct; the parser deconstructs its argument pairs.
    /// </summary>
    internal static class KeyValuePairExtensions
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }
}
