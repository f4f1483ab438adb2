/*
 * Declares the two attributes the C# compiler emits for nullable reference annotations, so
 * nullable contexts compile on targets whose framework lacks them; the compiler finds them by this
 * exact namespace and name. Both are internal, so each assembly keeps its own copy.
 */
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// https://www.meziantou.net/enable-csharp-8-compiler-features-on-non-supported-targets.htm.
    /// https://docs.microsoft.com/en-us/dotnet/csharp/language-reference/compiler-messages/cs8632.
    /// </summary>
#pragma warning disable CS1574, CS1591
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// One byte per type position in the annotated signature, in the order the compiler encodes
        /// them.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// The one-byte form wraps the value in a one-element array, so both constructors fill the
        /// same field.
        /// </summary>
        public NullableAttribute(byte b)
        {
            NullableFlags = new[] { b };
        }

        public NullableAttribute(byte[] b)
        {
            NullableFlags = b;
        }
    }

    /// <summary>
    /// https://www.meziantou.net/enable-csharp-8-compiler-features-on-non-supported-targets.htm.
    /// https://docs.microsoft.com/en-us/dotnet/csharp/language-reference/compiler-messages/cs8632.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte b)
        {
            Flag = b;
        }
    }
#pragma warning restore CS1574, CS1591
}
