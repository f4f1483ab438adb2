/*
 * Wires the condition parser with Autofac the way the programs do, then checks composite
 * conditions, parse errors and failures raised during evaluation. BuildParser is shared with
 * ConditionRuleTests. It joins a fixed system description and device list with the live registry,
 * and it registers every simple condition found in the conditions assembly. Parsing and evaluating
 * are separate steps here, so each test can show in which of the two an error is raised.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Autofac;
using Cyronor.Base.Abstractions;
using Cyronor.Base.DataAdapter;
using Cyronor.Base.Errors;
using Cyronor.Base.Tools;
using Cyronor.Hardware;
using Cyronor.Methods.Conditions;
using Cyronor.Methods.Conditions.Conditions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace DeskUpdate.Tests
{
    public class ConditionTests
    {
        /// <summary>
        /// Environment in which asking for any PCI ID list throws, so these tests never depend on
        /// list lookups.
        /// </summary>
        private sealed class Environment : IConditionEnvironment
        {
            public string SoftwareVariantId => "S0001";
            public int? SoftwarePoolId => 1;
            public string[] GetPCIIdList(string name) => throw ErrorCodes.UnknownPciIdList(name);
        }

        /// <summary>
        /// Hands the scanner a completed task over the given devices instead of scanning the
        /// machine.
        /// </summary>
        private sealed class Devices : IHardwareScannerCache
        {
            public Devices(DeviceInfo[] devices) => HardwareInfo = Task.FromResult(new HardwareInfo { DeviceInfo = devices });
            public Task<HardwareInfo> HardwareInfo { get; }
        }

        /// <summary>
        /// The parser as both programs join it: every ISimpleCondition of the conditions assembly
        /// registered, SimpleConditionBuilder over them, and the live SystemAccess over a fixed
        /// system description.
        /// </summary>
        internal static IConditionParser BuildParser(SystemInformationEx system, params DeviceInfo[] devices)
        {
            var builder = new ContainerBuilder();
            // Registered as an open generic, so every ILogger<T> that a condition or builder asks
            // for resolves to a NullLogger<T>.
            builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
            // Only the system information and the devices are fixed; RegistryAccess reads the real
            // registry, which is why ConditionRuleTests writes real keys.
            builder.RegisterInstance<ISystemAccess>(new SystemAccess(
                new StaticSystemInformationReader(system), new RegistryAccess(), new Devices(devices)));
            builder.Register(ctx => new HardwareScanner(ctx.Resolve<ILogger<HardwareScanner>>(),
                ctx.Resolve<ISystemAccess>(), false)).As<IHardwareScanner>();
            builder.RegisterInstance<IFileSystem>(new FileSystem(new DuFileFactory(NullLogger<DuFile>.Instance)));
            builder.RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance);
            builder.RegisterInstance(CultureInfo.InvariantCulture);
            // Every ISimpleCondition type in the assembly that holds AndCondition is registered.
            // This is what lets names such as @and, @Board or @OnTarget resolve, and a new
            // condition class there is picked up without changing this method.
            builder.RegisterAssemblyTypes(typeof(AndCondition).Assembly)
                .Where(x => x.IsAssignableTo<ISimpleCondition>())
                .As<ISimpleCondition>();
            // Resolving IEnumerable hands the builder every ISimpleCondition registered above.
            builder.Register(ctx => new SimpleConditionBuilder(ctx.Resolve<ILogger<SimpleConditionBuilder>>(),
                ctx.Resolve<IEnumerable<ISimpleCondition>>())).As<ISimpleConditionBuilder>();
            builder.Register(ctx => new ConditionParser(ctx.Resolve<ISimpleConditionBuilder>())).As<IConditionParser>();
            // Each call builds a new container, so each parser has its own set of condition
            // instances.
            return builder.Build().Resolve<IConditionParser>();
        }

        /// <summary>
        /// Only Board, OS and Architecture are set here, which is all that the conditions in this
        /// file read.
        /// </summary>
        private static ICondition Parse(string condition) =>
            BuildParser(new SystemInformationEx { Board = "D3xx-A", OS = "W10", Architecture = "AMD64" })
                .Parse(condition);

        private static Task<bool> Eval(string condition) => Parse(condition).Eval(new Environment());

        [Theory]
        [InlineData("@and(@true(), @Board(@is:\"d3xx-a\"), @not(@OS(@is:\"W7\")))", true)]
        [InlineData("@AND(@true(), @Architecture(@is:\"x86\"))", false)]
        [InlineData("@or(@false(), @not(@false()))", true)]
        [InlineData("@or(@false(), @OnTarget(), @Board(@is:\"other\"))", true)]
        [InlineData("@not(@or(@false(), @Board(@is:\"other\")))", true)]
        public async Task Composite_conditions_evaluate_against_the_system(string condition, bool expected)
        {
            Assert.Equal(expected, await Eval(condition));
        }

        [Theory]
        [InlineData("")]
        [InlineData("@true() @false()")]
        [InlineData("@not(@true(), @false())")]
        [InlineData("@Board(@is \"x\")")]
        [InlineData("@Board(@is:\"x)")]
        [InlineData("@true() #")]
        public void Malformed_conditions_raise_ConditionParseError(string condition)
        {
            var e = Assert.Throws<DuException>(() => Parse(condition));
            Assert.Equal(600, e.ErrorCode);
            Assert.StartsWith("The condition could not be parsed: ", e.Message);
        }

        [Fact]
        public async Task Unknown_condition_and_missing_argument_fail_when_evaluated()
        {
            // An unknown name is rejected by Parse itself, while a missing argument only fails
            // when Eval runs the condition.
            var unknown = Assert.Throws<DuException>(() => Parse("@NoSuchThing()"));
            Assert.Contains("Unknown condition: NoSuchThing", unknown.Message);
            var missing = await Assert.ThrowsAsync<DuException>(() => Eval("@Board()"));
            Assert.Contains("Missing arguments is", missing.Message);
        }
    }
}
