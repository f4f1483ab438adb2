/*
 * Checks the registry, hardware and system-information conditions one by one, each parsed and
 * evaluated by the parser that ConditionTests.BuildParser assembles. A fixed system description
 * and two fixed devices stand in for the machine. The registry is the real one: each test instance
 * writes a key of its own under HKLM before the test and removes it after, so the registry
 * conditions read known values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Microsoft.Win32;
using Xunit;

namespace DeskUpdate.Tests
{
    /// <summary>
    /// The simple conditions that decide the lists: the registry, the hardware and the system
    /// information, evaluated through the parser as the programs join it.
    /// </summary>
    public class ConditionRuleTests : IDisposable
    {
        /// <summary>
        /// Subkey under HKLM that the constructor fills and Dispose removes; the condition strings
        /// in the registry theory name this same path.
        /// </summary>
        private const string Key = @"SOFTWARE\Pelvitia\ConditionRuleTests";

        /// <summary>
        /// System values that the Board, Manufacturer, OS, SP, BuildNumber and Architecture
        /// conditions are matched against; SP is compared with Version, as the "22H2" case shows.
        /// </summary>
        private static readonly SystemInformationEx System = new SystemInformationEx
        {
            Board = "D3xx-A", Manufacturer = "Pelvitia", MarketingName = "Desk 100", OS = "W10", Version = "22H2",
            BuildNumber = "19045", Architecture = "AMD64",
        };

        /// <summary>
        /// The first device carries a SUBSYS suffix on its hardware ID and a separate compatible
        /// ID, so the tests can show that a shorter ID still matches the hardware ID while a
        /// compatible ID does not.
        /// </summary>
        private static readonly DeviceInfo[] Devices =
        {
            new DeviceInfo
            {
                HardwareIds = new[] { @"PCI\VEN_8086&DEV_A382&SUBSYS_11AA1734" }, CompatibleIds = new[] { @"PCI\CC_0106" },
                DriverNodes = new List<DriverNode> { new DriverNode { ProviderName = "Microsoft", DriverDate = "2024-01-01" } },
            },
            new DeviceInfo
            {
                HardwareIds = new[] { @"PCI\VEN_10EC&DEV_8168&SUBSYS_11AA1734" },
                DriverNodes = new List<DriverNode> { new DriverNode { ProviderName = "Realtek", DriverDate = "2022-03-02" } },
            },
        };

        /// <summary>
        /// Environment handed to Eval; only the "sata" and "lan" names resolve to PCI ID lists.
        /// </summary>
        private sealed class Package : IConditionEnvironment
        {
            public string SoftwareVariantId => "S0001";
            public int? SoftwarePoolId => 1;

            /// <summary>
            /// Any other name gives null, which the tests expect to surface as error 602 when a
            /// condition refers to it.
            /// </summary>
            public string[] GetPCIIdList(string name) => name == "sata" ? new[] { @"PCI\VEN_8086&DEV_A382" }
                : name == "lan" ? new[] { @"PCI\VEN_10EC&DEV_8168", @"PCI\VEN_10EC&DEV_8136" }
                : null;
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with Version as the
        /// string "2.5.0" and Build as DWord 42.
        /// </summary>
        public ConditionRuleTests()
        {
            using var key = Registry.LocalMachine.CreateSubKey(Key);
            key.SetValue("Version", "2.5.0");
            key.SetValue("Build", 42, RegistryValueKind.DWord);
        }

        /// <summary>
        /// The false argument lets the delete pass quietly when the key is already gone.
        /// </summary>
        public void Dispose() => Registry.LocalMachine.DeleteSubKeyTree(Key, false);

        /// <summary>
        /// A fresh parser and container are built for every condition, so no state carries over
        /// between cases.
        /// </summary>
        private static Task<bool> Eval(string condition) =>
            ConditionTests.BuildParser(System, Devices).Parse(condition).Eval(new Package());

        /// <summary>
        /// The first case names the hive in full and the others use HKLM, so both spellings must
        /// work. Its last segment, "Version", is a value rather than a subkey, yet the check is
        /// expected to be true. Build 42 gt 40 is true, and Version ne "2.5.0" is false. A missing
        /// value gives the resultIfNotExists answer. LegacyIsInstalled is expected to be true for
        /// "2.4.9" and false for "2.5.0", the stored version.
        /// </summary>
        [Theory]
        [InlineData(@"@Registry_Key_Exists(@is:""HKEY_LOCAL_MACHINE\\SOFTWARE\\Pelvitia\\ConditionRuleTests\\Version"")", true)]
        [InlineData(@"@Registry_Key_Exists(@is:""HKLM\\SOFTWARE\\Pelvitia\\ConditionRuleTests\\Missing"")", false)]
        [InlineData(@"@Registry_Key_Exists(@is:""HKLM\\SOFTWARE\\Pelvitia\\NoSuchKey\\Version"")", false)]
        [InlineData(@"@Registry_Value_Compare(@key:""HKLM\\SOFTWARE\\Pelvitia\\ConditionRuleTests"", @valueName:""Build"", @value:""40"", @compareOperator:""gt"", @registryView:""default"")", true)]
        [InlineData(@"@Registry_Value_Compare(@key:""HKLM\\SOFTWARE\\Pelvitia\\ConditionRuleTests"", @valueName:""Version"", @value:""2.5.0"", @compareOperator:""ne"", @registryView:""64"")", false)]
        [InlineData(@"@Registry_Value_Compare(@key:""HKLM\\SOFTWARE\\Pelvitia\\ConditionRuleTests"", @valueName:""Nothing"", @value:""1"", @compareOperator:""eq"", @registryView:""32"", @resultIfNotExists:""true"")", true)]
        [InlineData(@"@LegacyIsInstalled(@Key:""SOFTWARE\\Pelvitia\\ConditionRuleTests"", @ValueName:""Version"", @Value:""2.4.9"")", true)]
        [InlineData(@"@LegacyIsInstalled(@Key:""SOFTWARE\\Pelvitia\\ConditionRuleTests"", @ValueName:""Version"", @Value:""2.5.0"")", false)]
        public async Task Registry_conditions_read_the_registry(string condition, bool expected)
        {
            Assert.Equal(expected, await Eval(condition));
        }

        /// <summary>
        /// An ID that matches only the start of a hardware ID, in lower case, counts as installed,
        /// but a compatible ID does not. The LAN driver is dated 2022-03-02, so a required date of
        /// 2022-01-01 is met and 2022-03-03 is not. The sata device's only driver node, dated
        /// 2024-01-01, still gives false.
        /// </summary>
        [Theory]
        [InlineData(@"@HW_Installed(@is:""pci\\ven_8086&dev_a382"")", true)]
        [InlineData(@"@HW_Installed(@is:""PCI\\VEN_8086&DEV_A383"")", false)]
        [InlineData(@"@HW_Installed(@is:""PCI\\CC_0106"")", false)]
        [InlineData(@"@HW_Installed_List(@pciIdListRef:""lan"")", true)]
        [InlineData(@"@Driver_Installed(@driverDate:""2022-01-01"", @pciIdListRef:""lan"")", true)]
        [InlineData(@"@Driver_Installed(@driverDate:""2022-03-03"", @pciIdListRef:""lan"")", false)]
        [InlineData(@"@Driver_Installed(@driverDate:""2020-01-01"", @pciIdListRef:""sata"")", false)]
        public async Task Hardware_conditions_look_at_the_devices(string condition, bool expected)
        {
            Assert.Equal(expected, await Eval(condition));
        }

        [Fact]
        public async Task Hardware_conditions_reject_unknown_lists_and_bad_dates()
        {
            // Expects code 602 for a list name the environment does not know, and 601 for a date
            // with month 13.
            Assert.Equal(602, (await Assert.ThrowsAsync<DuException>(() => Eval(@"@HW_Installed_List(@pciIdListRef:""none"")"))).ErrorCode);
            Assert.Equal(601, (await Assert.ThrowsAsync<DuException>(() => Eval(@"@Driver_Installed(@driverDate:""2022-13-01"", @pciIdListRef:""lan"")"))).ErrorCode);
        }

        [Theory]
        [InlineData(@"@and(@Board(@is:""d3xx-a""), @Manufacturer(@is:""PELVITIA""), @MarketingName(@is:""Desk 100""))", true)]
        [InlineData(@"@and(@OS(@is:""W10""), @SP(@is:""22H2""), @BuildNumber(@is:""19045""), @Architecture(@is:""amd64""))", true)]
        [InlineData(@"@or(@OS(@is:""W11""), @SP(@is:""21H2""), @BuildNumber(@is:""22000""), @Board(@is:""D3xx""))", false)]
        public async Task System_information_conditions_compare_ignoring_case(string condition, bool expected)
        {
            Assert.Equal(expected, await Eval(condition));
        }
    }
}
