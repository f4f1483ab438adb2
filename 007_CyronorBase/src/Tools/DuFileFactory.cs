/*
 * Creates DuFile objects for a path, giving each one the same injected logger; nothing on disk is
 * touched at creation.
 */
using System;
using Microsoft.Extensions.Logging;

using Cyronor.Base.Abstractions;

namespace Cyronor.Base.Tools
{
    public class DuFileFactory : IDuFileFactory
    {
        private readonly ILogger<DuFile> _log;

        public DuFileFactory(ILogger<DuFile> log)
        {
            _log = log;
        }
        public IDuFile Create(String filePath)
        {
            return new DuFile(filePath, _log);
        }
    }
}
