/*
 * Shares one comparison among several system-information conditions. Each evaluation reads the
 * system information again through the system access and compares one of its fields with the
 * requested text, ignoring case under invariant culture. Subclasses choose only which field to
 * compare, and the base class does the reading and comparing.
 */
using System;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Logging;
using Cyronor.Base.Tools;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    public abstract class SysInfoCondition
    {
        private readonly ILogger _logger;
        private readonly ISystemAccess _systemAccess;

        public SysInfoCondition(ILogger logger, ISystemAccess systemAccess)
        {
            _logger = logger;
            _systemAccess = systemAccess;
        }

        public async Task<bool> Evaluate(string @is)
        {
            var result = await _systemAccess.ReadSystemInformation().ConfigureAwait(false);

            // A null field compares unequal to any non-null @is, so it matches only when @is is
            // also null.
            var compare = string.Compare(@is, ValueToCompare(result), StringComparison.InvariantCultureIgnoreCase);

            return compare == 0;
        }

        /// <summary>
        /// Selects which field of the freshly read information is compared; it is called once per
        /// evaluation.
        /// </summary>
        protected abstract string ValueToCompare(SystemInformation systemInformation);
    }

    /// <summary>
    /// Compares against the Version field. The builder finds it under the name "SP", because it
    /// looks up a lowercased name plus "condition".
    /// </summary>
    public class SPCondition : SysInfoCondition, ISimpleCondition
    {
        public SPCondition(ILogger<SPCondition> logger, ISystemAccess systemAccess) : base(logger, systemAccess)
        {
        }

        protected override string ValueToCompare(SystemInformation systemInformation)
        {
            return systemInformation.Version;
        }
    }

    /// <summary>
    /// Compares against the Architecture field of the system information.
    /// </summary>
    public class ArchitectureCondition : SysInfoCondition, ISimpleCondition
    {
        public ArchitectureCondition(ILogger<ArchitectureCondition> logger, ISystemAccess systemAccess) : base(logger,
            systemAccess)
        {
        }

        protected override string ValueToCompare(SystemInformation systemInformation)
        {
            return systemInformation.Architecture;
        }
    }

    /// <summary>
    /// Compares against the Board field of the system information.
    /// </summary>
    public class BoardCondition : SysInfoCondition, ISimpleCondition
    {
        public BoardCondition(ILogger<BoardCondition> logger, ISystemAccess systemAccess) : base(logger,
            systemAccess)
        {
        }

        protected override string ValueToCompare(SystemInformation systemInformation)
        {
            return systemInformation.Board;
        }
    }

    /// <summary>
    /// Compares against the Manufacturer field of the system information.
    /// </summary>
    public class ManufacturerCondition : SysInfoCondition, ISimpleCondition
    {
        public ManufacturerCondition(ILogger<ManufacturerCondition> logger, ISystemAccess systemAccess) : base(logger,
            systemAccess)
        {
        }

        protected override string ValueToCompare(SystemInformation systemInformation)
        {
            return systemInformation.Manufacturer;
        }
    }

    /// <summary>
    /// Compares against the MarketingName field of the system information.
    /// </summary>
    public class MarketingNameCondition : SysInfoCondition, ISimpleCondition
    {
        public MarketingNameCondition(ILogger<MarketingNameCondition> logger, ISystemAccess systemAccess) : base(logger,
            systemAccess)
        {
        }

        protected override string ValueToCompare(SystemInformation systemInformation)
        {
            return systemInformation.MarketingName;
        }
    }

    /// <summary>
    /// Compares against the OS field of the system information.
    /// </summary>
    public class OSCondition : SysInfoCondition, ISimpleCondition
    {
        public OSCondition(ILogger<OSCondition> logger, ISystemAccess systemAccess) : base(logger,
            systemAccess)
        {
        }

        protected override string ValueToCompare(SystemInformation systemInformation)
        {
            return systemInformation.OS;
        }
    }

    /// <summary>
    /// Compares against the BuildNumber field of the system information.
    /// </summary>
    public class BuildNumberCondition : SysInfoCondition, ISimpleCondition
    {
        public BuildNumberCondition(ILogger<BuildNumberCondition> logger, ISystemAccess systemAccess) : base(logger,
            systemAccess)
        {
        }

        protected override string ValueToCompare(SystemInformation systemInformation)
        {
            return systemInformation.BuildNumber;
        }
    }
}
