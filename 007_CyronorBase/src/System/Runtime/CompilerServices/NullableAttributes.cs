/*
 * Internal nullability metadata attributes: NullableAttribute stores one flag byte or a byte
 * array, and NullableContextAttribute stores a single flag; nullable annotations are off for this
 * file.
 */
using System;

#nullable disable annotations

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue,
       AllowMultiple = false, Inherited = false)]
    [Microsoft.CodeAnalysis.Embedded]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps the single byte in a one-element array, giving NullableFlags the same shape as the
        /// array overload.
        /// </summary>
        public NullableAttribute(byte d)
        {
            NullableFlags = new byte[] { d };
        }

        public NullableAttribute(byte[] d)
        {
            // Stores the array reference as passed, without copying it.
            NullableFlags = d;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct | AttributeTargets.Delegate,
       AllowMultiple = false, Inherited = false)]
    [Microsoft.CodeAnalysis.Embedded]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte d)
        {
            Flag = d;
        }
    }
}
