/*
 * Checks through the injected file system abstraction whether a path exists, counting either a
 * file or a directory as a match.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Cyronor.Base.Logging;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    public class File_ExistsCondition : ISimpleCondition
    {
        private readonly ILogger<File_ExistsCondition> _logger;
        private readonly IFileSystem _fileSystem;

        public File_ExistsCondition(ILogger<File_ExistsCondition> logger, IFileSystem fileSystem)
        {
            _logger = logger;
            _fileSystem = fileSystem;
        }

        public bool Evaluate(string @is)
        {
            // A null or empty path is rejected with an error instead of being reported as missing.
            if (string.IsNullOrEmpty(@is))
            {
                throw ErrorCodes.FileNameIsNullOrEmpty(nameof(@is));
            }

            return _fileSystem.FileExists(@is) || _fileSystem.DirectoryExists(@is);
        }
    }
}
