/*
 * Checks that validation tokens expire at seven days and that the export header and text line up
 * field by field.
 */
using MUDLibrary;
using System;
using Xunit;

namespace IpcOsRestoreToolCreator.Tests
{
    public class MUDSerialEntryModelTests
    {
        [Theory]
        [InlineData(1, false)]
        [InlineData(0, true)]
        public void ValidationTokenExpiresAtSevenDays(int minutesUnderSevenDays, bool expired)
        {
            // With 1 minute to spare the token is valid. With 0 minutes it is already seven days
            // old when the model reads the clock after this line, so it counts as expired.
            var model = new MUDSerialEntryModel { AuthenticationDateTime = DateTime.Now.AddDays(-7).AddMinutes(minutesUnderSevenDays) };

            Assert.Equal(expired, model.IsValidationTokenExpired());
        }

        [Fact]
        public void ExportTextFollowsExportHeader()
        {
            var generated = new DateTime(2026, 12, 1, 8, 0, 0);
            var produced = new DateTime(2025, 3, 4, 5, 6, 7);
            var model = new MUDSerialEntryModel
            {
                SN = "SN1", Article = "ART1", Orderkey = "OK1", Article_Description = "IPC1", OS_Description = "OS1",
                date = produced, AuthenticationDateTime = generated, TotalFileSizeInMB = 42
            };

            // Both calls join eight fields with the given separator in the same order. Dates use
            // DateTime's default text, and the size gets ' MB' appended.
            Assert.Equal(
                new[] { "Serial Number:", "ArticleNum:", "Orderkey:", "IPC Type:", "OS Type:", "Last Production Date:", "Token Generated:", "Total Download Size:" },
                model.ExportHeader("|").Split('|'));
            Assert.Equal(
                new[] { "SN1", "ART1", "OK1", "IPC1", "OS1", produced.ToString(), generated.ToString(), "42 MB" },
                model.ExportText("|").Split('|'));
        }
    }
}
