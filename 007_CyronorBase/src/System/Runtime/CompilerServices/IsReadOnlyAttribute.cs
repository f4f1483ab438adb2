/*
 * Internal IsReadOnlyAttribute tagged with EmbeddedAttribute; it carries no data.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [Microsoft.CodeAnalysis.EmbeddedAttribute]
    internal sealed class IsReadOnlyAttribute : Attribute
    {
        public IsReadOnlyAttribute()
        {
        }
    }
}
