/*
 * Declares a sealed marker attribute that can be placed on most kinds of type and member and
 * carries two boolean flags. It adds no behaviour of its own, and compiler warnings are disabled
 * for the file.
 */
#pragma warning disable
namespace Cyronor.RemoteData.RefitInternalGenerated
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage()]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    sealed class PreserveAttribute : global::System.Attribute
    {
        /// <summary>
        /// Public fields rather than properties, so they can be set as named arguments, e.g.
        /// [Preserve(AllMembers = true)].
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}
