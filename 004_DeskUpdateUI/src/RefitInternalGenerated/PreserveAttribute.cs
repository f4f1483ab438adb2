/*
 * Declares a sealed marker attribute that can be placed on classes, structs, enums, constructors,
 * methods, properties, fields, events, interfaces and delegates, and is excluded from code
 * coverage. It has no behaviour of its own.
 */
using System;

namespace DeskUpdate.UI.RefitInternalGenerated
{
    [AttributeUsage(AttributeTargets.Class                 |
                    AttributeTargets.Struct                |
                    AttributeTargets.Enum                  |
                    AttributeTargets.Constructor           |
                    AttributeTargets.Method                |
                    AttributeTargets.Property              |
                    AttributeTargets.Field                 |
                    AttributeTargets.Event                 |
                    AttributeTargets.Interface             |
                    AttributeTargets.Delegate)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    sealed class PreserveAttribute : Attribute
    {
        //
        // Fields
        //
        public bool AllMembers;
        /// <summary>
        /// AllMembers and Conditional are plain public fields, set with named arguments such as
        /// [Preserve(AllMembers = true)]; nothing here reads them.
        /// </summary>
        public bool Conditional;
    } // class PreserveAttribute
} // namespace DeskUpdate.UI.RefitInternalGenerated
