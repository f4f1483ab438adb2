/*
 * A system together with its immutable package list and its BIOS package.
 */
using System.Collections.Immutable;

namespace Cyronor.Base.Abstractions
{
    public interface ISystem : ISystemBase
    {
        ImmutableList<IPackage> Packages { get; }

        IBiosPackage BiosPackage { get; }
    }
}
