/*
 * Creates DriverInstance objects for the base method class, giving each a logger typed for
 * DriverInstance. The constructor requires a file system and a driver installer, throwing
 * ArgumentNullException when either is null, and keeps both in fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.LoggingMethods
{
    [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "temporary code")]
    public class Driver : MethodClass<DriverInstance>
    {
        private readonly IFileSystem _fileHelper;
        private readonly IDriverInstaller _driverInstaller;

        public Driver(ILoggerFactory loggerFactory, IFileSystem fileHelper, IDriverInstaller driverInstaller) 
            : base(loggerFactory)
        {
            _fileHelper = fileHelper ?? throw new ArgumentNullException(nameof(fileHelper));
            _driverInstaller = driverInstaller ?? throw new ArgumentNullException(nameof(driverInstaller));
        }

        protected override IMethod CreateNewObject()
        {
            return new DriverInstance(_loggerFactory.CreateLogger<DriverInstance>());
        }
    }
}
