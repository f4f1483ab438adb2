/*
 * Covers ducmd's start-up paths: the help text, the /e error list, command-line errors with their
 * numbers, the /sppwd password store, and the catch-all handler that turns an unexpected error
 * into 9099. Each test creates its own Ducmd and disposes it when it ends.
 */
using System.IO;
using Cyronor.Base.CommonConfiguration;
using Xunit;

namespace DeskUpdate.Tests
{
    [Collection("ducmd")]
    public class DucmdStartTests
    {
        [Theory]
        [InlineData("/?")]
        [InlineData("/HELP")]
        public void Help_prints_the_usage(string option)
        {
            using var ducmd = new Ducmd();
            var (exitCode, output, _) = ducmd.Run(option);
            Assert.Equal(0, exitCode);
            // Checks one row of the usage table and one example line, so both the option table and
            // the examples are printed.
            Assert.Contains("| /pack:<pkg1,pkg2,...>   |", output);
            Assert.Contains("DUCMD /INSTALL /PACK:1001010,1002020", output);
        }

        [Fact]
        public void E_lists_every_error_number_with_its_text()
        {
            using var ducmd = new Ducmd();
            var (exitCode, output, _) = ducmd.Run("/e");
            Assert.Equal(0, exitCode);
            // Numbers are right-aligned before " : ", e.g. three spaces before 903 and two before
            // 9099.
            Assert.Contains("   903 : The command line holds an option that the program does not know.", output);
            Assert.Contains("  9099 : An unexpected error occurred in the program.", output);
        }

        /// <summary>
        /// 909 fires even when the repeat differs in case (/list, /LIST). 911 comes from /pkgfolder
        /// given without /projectdb. The error output shows "number: message".
        /// </summary>
        [Theory]
        [InlineData(903, "Unknown command-line option: /bogus", "/bogus")]
        [InlineData(909, "The option /list may be set only once.", "/list", "/LIST")]
        [InlineData(910, "The option /projectdb needs a value.", "/projectdb")]
        [InlineData(911, "The option /projectdb is missing.", "/pkgfolder", "x")]
        [InlineData(902, "The option /sppwd needs the password as its value.", "/sppwd")]
        [InlineData(603, "The parameter never is not valid.", "/scheduleinterval", "never")]
        public void Command_line_errors_exit_with_their_number(int number, string message, params string[] args)
        {
            using var ducmd = new Ducmd();
            var (exitCode, _, error) = ducmd.Run(args);
            Assert.Equal(Ducmd.ExitCodeOf(number), exitCode);
            Assert.Contains($"{number}: {message}", error);
        }

        [Fact]
        public void Sppwd_stores_the_password_encrypted_and_the_options_read_it_in_clear()
        {
            using var ducmd = new Ducmd();
            // The file is pre-filled with Culture, so the test can check that /sppwd keeps the
            // other settings when it adds the password.
            File.WriteAllText(ducmd.SettingsFile, "{ \"DUCMD\": { \"Culture\": \"en-US\" } }");
            var (exitCode, _, _) = ducmd.Run("/sppwd", "s3cret-Pass");
            Assert.Equal(0, exitCode);

            var settings = File.ReadAllText(ducmd.SettingsFile);
            Assert.DoesNotContain("s3cret-Pass", settings);
            Assert.Contains("\"Password\"", settings);
            Assert.Contains("en-US", settings);

            // Lets CommonConfiguration.Build find the same settings file that ducmd wrote.
            // Environment variables are process-wide, so the finally block clears it for the other
            // tests.
            System.Environment.SetEnvironmentVariable("DU_APPFOLDER", ducmd.AppFolder);
            try
            {
                var configuration = CommonConfiguration.Build("DUCMD", new System.Collections.Generic.Dictionary<string, string>());
                var options = CommonConfiguration.GetOptions<DuCmdOptions>(configuration.GetSection("DUCMD"));
                // The options hold the password in clear text, while the file on disk does not.
                Assert.Equal("s3cret-Pass", options.Proxy.Password);
                Assert.Equal("en-US", options.Culture);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("DU_APPFOLDER", null);
            }
        }

        [Fact]
        public void Any_other_error_reaches_the_handler_and_exits_with_its_number()
        {
            using var ducmd = new Ducmd();
            // An unknown culture name makes /list fail with an error that is not a command-line
            // error, so it reaches the general handler.
            File.WriteAllText(ducmd.SettingsFile, "{ \"DUCMD\": { \"Culture\": \"no-such-culture-at-all\" } }");
            var (exitCode, _, error) = ducmd.Run("/list");
            Assert.Equal(Ducmd.ExitCodeOf(9099), exitCode);
            Assert.Contains("Error 9099: Internal error: ", error);
        }
    }
}
