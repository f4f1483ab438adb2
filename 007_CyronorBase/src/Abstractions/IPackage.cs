/*
 * Full package description adding parent id, class, description, a reboot-before flag,
 * install-check and applicability conditions, order, file data and severity.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IPackage : IBasePackage, IConditionEnvironment
    {
        string ParentId { get; }

        string Class { get; }

        string Description { get; }

        bool RebootBefore { get; }

        ICondition InstallCheck { get; }

        ICondition Condition { get; }

        int Order { get; }

        IPackageFile File { get; }

        int Severity { get; }

        string SeverityComment { get; }
    }
}
