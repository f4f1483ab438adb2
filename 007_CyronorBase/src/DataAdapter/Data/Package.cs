/*
 * Holds one software package's descriptive, reboot, condition, file and method data as read-only
 * values set once in the constructor. It also holds PCI ID lists, which arrive as UTF-8 JSON bytes
 * and are parsed up front. Nothing changes after construction, and lookups by list name go through
 * GetPCIIdList.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cyronor.Base.Abstractions;

using Newtonsoft.Json;

namespace Cyronor.Base.DataAdapter.Data
{
    class Package : IPackage
    {
        public Package(string softwareVariantId, int softwarePoolId, string displayName, string version, string parentId,
                       string @class, string description, bool rebootAfter, bool rebootBefore, ICondition installCheck,
                       ICondition condition, IPackageFile file, int order, byte[] pciIdLists, IMethod methods,
                       long packageCompressedSize, int severity, string severityComment)
        {
            SoftwareVariantId = softwareVariantId;
            SoftwarePoolId = softwarePoolId;
            DisplayName = displayName;
            Version = version;
            ParentId = parentId;
            Class = @class;
            Description = description;
            RebootAfter = rebootAfter;
            RebootBefore = rebootBefore;
            InstallCheck = installCheck;
            Condition = condition;
            File = file;
            Order = order;
            // The bytes must decode to a JSON object that maps each list name to an array of
            // strings; anything the deserializer cannot read throws here and no Package is
            // created.
            _pciIdLists = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(Encoding.UTF8.GetString(pciIdLists));
            Methods = methods;
            Size = packageCompressedSize;
            Severity = severity;
            SeverityComment = severityComment;
        }

        /// <summary>
        /// Keys use the dictionary's default comparer, so names passed to GetPCIIdList must match
        /// in case.
        /// </summary>
        readonly Dictionary<string, string[]> _pciIdLists;

        public string SoftwareVariantId { get; }

        public int? SoftwarePoolId { get; }

        public string DisplayName { get; }

        public string Version { get; }

        public string ParentId { get; }

        public string Class { get; }

        public string Description { get; }

        public bool RebootAfter { get; }

        public bool RebootBefore { get; }

        public ICondition InstallCheck { get; }

        public ICondition Condition { get; }

        public IPackageFile File { get; }

        public int Order { get; }

        public IMethod Methods { get; }

        public long Size { get; }

        public int Severity { get; }

        public string SeverityComment { get; }

        /// <summary>
        /// Returns the array stored under name, or null when the JSON had no list of that name, so
        /// callers must test for null rather than for an empty array.
        /// </summary>
        public string[] GetPCIIdList(string name)
        {
            if (_pciIdLists.TryGetValue(name, out var list))
            {
                return list;
            }
            return null;
        }
    }
}
