/*
 * Declares an empty marker attribute produced by Refit code generation, usable on types, members,
 * constructors and delegates. It only carries two public flags, AllMembers and Conditional, which
 * nothing in this class reads; warnings are disabled for the generated block and coverage tools
 * skip it.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;

// Task `Refit Code Generation` Start
#pragma warning disable
namespace ducmd.RefitInternalGenerated {
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.AttributeUsage(
        global::System.AttributeTargets.Class |
        global::System.AttributeTargets.Struct |
        global::System.AttributeTargets.Enum |
        global::System.AttributeTargets.Constructor |
        global::System.AttributeTargets.Method |
        global::System.AttributeTargets.Property |
        global::System.AttributeTargets.Field |
        global::System.AttributeTargets.Event |
        global::System.AttributeTargets.Interface |
        global::System.AttributeTargets.Delegate
    )]
    sealed class PreserveAttribute : global::System.Attribute {
        //
        // Fields
        //
        public bool AllMembers;

        public bool Conditional;
    }
}
#pragma warning restore
// Task `Refit Code Generation` End
