/*
 * Values a condition can read: a variant id, an optional pool id, and PCI id lists looked up by
 * name.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IConditionEnvironment
    {
        string SoftwareVariantId { get; }

        int? SoftwarePoolId { get; }

        string[] GetPCIIdList(string name);
    }
}
