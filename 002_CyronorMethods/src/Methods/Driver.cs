/*
 * Registers the driver method. The constructor rejects a null file system or driver installer, and
 * each GetInstance call gets a new DriverInstance with its own typed logger and the shared
 * helpers.
 */
using System;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Methods
{
    public class Driver : MethodClass<DriverInstance>
    {
        private readonly IDriverInstaller _driverInstaller;
        private readonly IFileSystem _fileHelper;

        public Driver(ILoggerFactory loggerFactory, IFileSystem fileHelper, IDriverInstaller driverInstaller) : base(
            loggerFactory)
        {
            _fileHelper = fileHelper ?? throw new ArgumentNullException(nameof(fileHelper));
            _driverInstaller = driverInstaller ?? throw new ArgumentNullException(nameof(driverInstaller));
        }

        protected override IMethod CreateNewObject()
        {
            return new DriverInstance(_loggerFactory.CreateLogger<DriverInstance>(), _fileHelper, _driverInstaller);
        }
    }
}
