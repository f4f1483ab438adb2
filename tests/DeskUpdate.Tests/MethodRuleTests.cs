/*
 * Builds MethodFactory the way ducmd does: an Autofac container registers every IMethodClass in
 * the Cyronor.Methods.Methods namespace with null loggers, real file and process helpers, package
 * exceptions keyed by upper-cased pool id, and a driver installer that only records inf paths.
 * Tests create MethodEntry values and run the methods against a Package whose working folder is a
 * fresh temp folder for each test. They check argument validation, result chaining, return codes,
 * msi, driver, XML write and XML merge rules.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Autofac;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Tools;
using Cyronor.Methods;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace DeskUpdate.Tests
{
    /// <summary>
    /// The rules the install methods rest on, with the method classes registered as ducmd does.
    /// </summary>
    public class MethodRuleTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own folder, which Dispose
        /// deletes.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "methods-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Collects every inf path the driver method hands to RecordingDriverInstaller.
        /// </summary>
        private readonly List<string> _installedDrivers = new List<string>();

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Dispose does nothing, so the test folder stays until the test class's Dispose.
        /// </summary>
        private sealed class Folder : IWorkingDirectory
        {
            public Folder(string name) => Name = name;
            public string Name { get; }
            public void Dispose() { }
        }

        /// <summary>
        /// Pool id 4242 matches the PackageException in the return-code test. Install throws
        /// because the tests run methods directly.
        /// </summary>
        private sealed class Package : IInstallablePackage
        {
            public Package(string folder, bool rebootAfter) { DirectoryName = new Folder(folder); RebootAfter = rebootAfter; }
            public string SoftwareVariantId => "S0042";
            public int? SoftwarePoolId => 4242;
            public string[] GetPCIIdList(string name) => null;
            public string DisplayName => "Test package";
            public bool RebootAfter { get; }
            public IWorkingDirectory DirectoryName { get; }
            public Task<MethodResult> Install(CancellationToken token) => throw new NotSupportedException();
            public void Dispose() { }
        }

        private sealed class RecordingDriverInstaller : IDriverInstaller
        {
            private readonly List<string> _installed;
            public RecordingDriverInstaller(List<string> installed) => _installed = installed;
            /// <summary>
            /// Returns false, so an installed driver never reports a needed reboot.
            /// </summary>
            public Task<bool> DiInstallDriver(string fullInfPath) { _installed.Add(fullInfPath); return Task.FromResult(false); }
        }

        private IMethodFactory Factory(params PackageException[] exceptions)
        {
            var builder = new ContainerBuilder();
            // The open generic resolves any ILogger<T> to NullLogger<T>.
            builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
            builder.RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance);
            // Keys are upper-cased pool ids. Two exceptions for the same pool would make
            // ToImmutableDictionary throw.
            builder.RegisterInstance(exceptions.ToImmutableDictionary(x => x.SoftwarePoolId.ToUpperInvariant(), x => x));
            builder.RegisterInstance<IProcessHelper>(new ProcessHelper(new FileFinder(NullLogger<FileFinder>.Instance)));
            builder.RegisterInstance<IFileFinder>(new FileFinder(NullLogger<FileFinder>.Instance));
            builder.RegisterInstance<IFileSystem>(new FileSystem(new DuFileFactory(NullLogger<DuFile>.Instance)));
            builder.RegisterInstance<IDriverInstaller>(new RecordingDriverInstaller(_installedDrivers));
            // Only types in that namespace that implement IMethodClass are registered, all as
            // IMethodClass, so MethodFactory receives them as one sequence.
            builder.RegisterAssemblyTypes(typeof(MethodFactory).Assembly)
                .Where(x => x.IsInNamespace("Cyronor.Methods.Methods"))
                .Where(x => x.IsAssignableTo<IMethodClass>())
                .As<IMethodClass>();
            var container = builder.Build();
            return new MethodFactory(NullLoggerFactory.Instance, container.Resolve<IEnumerable<IMethodClass>>());
        }

        /// <summary>
        /// Order is fixed at 1. Repeating an argument name would make ToDictionary throw.
        /// </summary>
        private static MethodEntry Entry(string name, params (string, string)[] arguments) => new MethodEntry
        {
            Order = 1, Name = name, Arguments = arguments.ToDictionary(a => a.Item1, a => a.Item2),
        };

        /// <summary>
        /// The path is relative to the test folder, and missing folders are created. Content
        /// defaults to empty.
        /// </summary>
        private void Write(string path, string content = "")
        {
            var full = Path.Combine(_folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, content);
        }

        [Fact]
        public void Method_arguments_are_checked_by_name()
        {
            var factory = Factory();
            // Method names match regardless of case ("Application", "application", "XMLWRITE"). A
            // missing argument and an unused extra one both throw.
            Assert.Contains("Parameter Parameter is missing",
                Assert.ThrowsAny<Exception>(() => factory.Create(Entry("Application", ("File", "setup.exe")))).Message);
            Assert.Contains("No all parameters are used",
                Assert.ThrowsAny<Exception>(() => factory.Create(Entry("application", ("File", "a"), ("Parameter", ""), ("Extra", "x")))).Message);
            // A Quiet value that is neither true nor false gives 501.
            Assert.Equal(501, Assert.Throws<DuException>(() => factory.Create(Entry("Msiexec",
                ("File", "a.msi"), ("Quiet", "maybe"), ("Norestart", "0")))).ErrorCode);
            // Registry with only a Key argument gives 400.
            Assert.Equal(400, Assert.Throws<DuException>(() => factory.Create(Entry("Registry", ("Key", "x")))).ErrorCode);
            Assert.NotNull(factory.Create(Entry("XMLWRITE", ("File", "a.xml"), ("XPath", "/a"), ("Value", "1"))));
        }

        [Theory]
        [InlineData(MethodResult.NoReboot, MethodResult.NoReboot, MethodResult.NoReboot)]
        [InlineData(MethodResult.NoReboot, MethodResult.RebootRequired, MethodResult.RebootRequired)]
        [InlineData(MethodResult.RebootRequired, MethodResult.NoReboot, MethodResult.RebootRequired)]
        [InlineData(MethodResult.RebootRequired, MethodResult.ShutdownRequired, MethodResult.ShutdownRequired)]
        [InlineData(MethodResult.ShutdownRequired, MethodResult.RebootRequired, MethodResult.ShutdownRequired)]
        public void The_result_chain_keeps_the_strongest_need(MethodResult first, MethodResult second, MethodResult expected)
        {
            // The stronger need always wins in either order: ShutdownRequired over RebootRequired
            // over NoReboot.
            Assert.Equal(expected, first.Chain(second));
        }

        [Fact]
        public async Task An_application_fails_on_an_error_code_unless_it_is_ignored()
        {
            // The sample assembly serves as setup.exe. With "too few" as its parameter it returns
            // 1, which the method turns into 502.
            File.Copy(typeof(SampleProject.Sample).Assembly.Location, Path.Combine(_folder, "setup.exe"));
            var wrongUse = Entry("Application", ("File", "setup.exe"), ("Parameter", "too few"));

            var error = await Assert.ThrowsAsync<DuException>(() => Factory().Create(wrongUse).Run(new Package(_folder, false)));
            Assert.Equal(502, error.ErrorCode);
            Assert.Contains("returned the error code 1", error.Message);

            var ignored = Entry("Application", ("File", "setup.exe"), ("Parameter", "too few"), ("ignoreReturnCode", "true"));
            // ignoreReturnCode on the entry makes the same run succeed.
            Assert.Equal(MethodResult.NoReboot, await Factory().Create(ignored).Run(new Package(_folder, false)));

            var byException = Factory(new PackageException { SoftwarePoolId = "4242", IgnoreReturnCode = true });
            // The pool exception ignores the return code too. With RebootAfter set on the package,
            // the result becomes RebootRequired.
            Assert.Equal(MethodResult.RebootRequired, await byException.Create(wrongUse).Run(new Package(_folder, true)));
        }

        [Fact]
        public async Task An_msi_file_whose_name_holds_a_space_is_installed()
        {
            const string product = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\sample runtime";
            // The msiexec.exe from the stubs project sits next to the package file.
            File.Copy(Path.Combine(Ducmd.Root, "stubs", "Stubs", "bin", "Debug", "net48", "msiexec.exe"), Path.Combine(_folder, "msiexec.exe"));
            Write("sample runtime.msi", "sample windows installer package");
            try
            {
                var method = Factory().Create(Entry("Msiexec", ("File", "sample runtime.msi"), ("Quiet", "true"), ("Norestart", "true")));
                Assert.Equal(MethodResult.NoReboot, await method.Run(new Package(_folder, false)));
                using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(product);
                // InstallSource must be the full path with its space, so the file name reached the
                // installer whole.
                Assert.Equal(Path.Combine(_folder, "sample runtime.msi"), key?.GetValue("InstallSource"));
            }
            finally
            {
                // Passing false makes a missing key no error, so cleanup also works after a failed
                // run.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(product, false);
            }
        }

        [Fact]
        public async Task Driver_patterns_take_a_folder_s_infs_less_the_excluded_files()
        {
            Write("driver/a.inf");
            Write("driver/b.inf");
            Write("driver/readme.txt");
            Write("extra/c.inf");
            // The ';' separates entries. A folder entry takes its .inf files, so readme.txt is
            // skipped, and ExcludeFiles then removes b.inf.
            var method = Factory().Create(Entry("Driver", ("FilesOrPath", "driver;extra/c.inf"), ("ExcludeFiles", "driver/b.inf")));

            await method.Run(new Package(_folder, false));
            // Names are sorted because the test does not rely on install order.
            Assert.Equal(new[] { "a.inf", "c.inf" }, _installedDrivers.Select(Path.GetFileName).OrderBy(n => n));

            var missing = Factory().Create(Entry("Driver", ("FilesOrPath", "*.sys"), ("ExcludeFiles", "")));
            // A pattern that matches no file gives 402.
            Assert.Equal(402, (await Assert.ThrowsAsync<DuException>(() => missing.Run(new Package(_folder, false)))).ErrorCode);
        }

        [Fact]
        public async Task Xml_write_and_merge_change_the_target_file()
        {
            // The target document has a default namespace, so every XPath step needs a prefix.
            Write("settings.xml", "<settings xmlns=\"urn:sample\"><update>off</update><server name=\"a\">1</server><server name=\"b\">2</server></settings>");
            // op="delete" removes server b. The delete for c, which is absent from the target,
            // must not fail.
            Write("add.xml", "<settings xmlns=\"urn:sample\" xmlns:fts=\"http://xmlmerge.example/ns/xmlmerge\">" +
                "<server name=\"b\" fts:op=\"delete\"/><server name=\"c\" fts:op=\"delete\"/><proxy>none</proxy><update>daily</update></settings>");
            var target = Path.Combine(_folder, "settings.xml");

            // The ftsdef prefix stands for the target's default namespace.
            await Factory().Create(Entry("XMLWrite", ("File", "settings.xml"), ("XPath", "/ftsdef:settings/ftsdef:server[@name='a']"), ("Value", "9")))
                .Run(new Package(_folder, false));
            Assert.Equal("9", XDocument.Load(target).Root.Elements().Single(e => (string)e.Attribute("name") == "a").Value);

            // Main_Xml is an absolute path here, while Add_Xml is relative to the package folder.
            await Factory().Create(Entry("XmlMerge", ("Main_Xml", target), ("Add_Xml", "add.xml"))).Run(new Package(_folder, false));
            var merged = XDocument.Load(target).Root;
            XNamespace ns = "urn:sample";
            Assert.Equal("daily", merged.Element(ns + "update").Value);
            Assert.Equal("none", merged.Element(ns + "proxy").Value);
            // Only server a remains, still holding the value 9 written above.
            Assert.Equal(new[] { "a" }, merged.Elements(ns + "server").Select(e => (string)e.Attribute("name")));
            // The merge control namespace must not leak into the result.
            Assert.DoesNotContain("xmlmerge.example", merged.ToString());
        }
    }
}
