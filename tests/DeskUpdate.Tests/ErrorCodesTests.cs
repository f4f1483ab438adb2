/*
 * Checks the error factory: each factory method returns an exception carrying its number and
 * formatted message, and ShowAllErrorNumbers prints every number in ascending order.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Cyronor.Base.Errors;
using Xunit;

namespace DeskUpdate.Tests
{
    public class ErrorCodesTests
    {
        [Fact]
        public void An_error_carries_its_number_and_its_formatted_text()
        {
            var e = ErrorCodes.NoSuchPackage(17, "S0001", "Chipset driver");
            Assert.Equal(200, e.ErrorCode);
            Assert.Equal("The package 17/S0001 (Chipset driver) does not exist.", e.Message);

            var option = ErrorCodes.UnknownCommandLineOption("/bogus");
            Assert.Equal(903, option.ErrorCode);
            Assert.Equal("Unknown command-line option: /bogus", option.Message);

            Assert.Equal(308, ErrorCodes.FileTransferException().ErrorCode);
        }

        [Fact]
        public void ShowAllErrorNumbers_lists_every_number_in_order()
        {
            // In multiline mode, each line of the form "  <digits> : <text>" gives one number. For
            // example, "   903 : The command…" gives 903.
            var numbers = Regex.Matches(ErrorCodes.ShowAllErrorNumbers(), @"^\s*(\d+) : \S", RegexOptions.Multiline)
                .Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
            Assert.Equal(numbers.OrderBy(n => n), numbers);
            Assert.Contains(100, numbers);
            Assert.Contains(308, numbers);
            Assert.Contains(911, numbers);
            Assert.Contains(9099, numbers);
            // An exact count, so adding or removing any error number breaks this test.
            Assert.Equal(86, numbers.Count);
        }
    }
}
