/*
 * Makes MessageBox.Show(string) in this assembly throw an xUnit exception carrying its text.
 * Checks the production or development flag of two assemblies, and that user settings survive a
 * save and a load.
 */
using IpcOsRestoreToolCreator.Helpers;
using IpcOsRestoreToolCreator.Utils;
using MUDLibrary;
using System.IO;
using Xunit;

namespace System.Windows
{
    /// <summary>
    /// Calls bound here fail the test with the message instead of opening a dialog.
    /// </summary>
    internal static class MessageBox
    {
        public static void Show(string messageBoxText) => throw new Xunit.Sdk.XunitException(messageBoxText);
    }
}

namespace IpcOsRestoreToolCreator.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ProductionVersionOneMarksAProductionBuild()
        {
            // The test assembly must report production, and MUDLibrary's assembly development.
            Assert.True(DevOrProd.GetProductionOrDevelopment(typeof(ProgramTests).Assembly));
            Assert.False(DevOrProd.GetProductionOrDevelopment(typeof(MUDDataAccess).Assembly));
        }

        [Fact]
        public void UserSettingsAreSavedAndLoaded()
        {
            var settings = UserConfigSettings.Instance;
            settings.LogDir = Path.Combine(Directory.CreateTempSubdirectory().FullName, "IpcOsRestoreToolCreator.log");
            // The folder named like the log file is not created here, so Save must create it.
            settings.SettingsPath = Path.Combine(settings.LogDir, "UserConfigSettings.json");
            settings.DownloadPath = "D:\\Restore";
            settings.SerialNumber = "IPC-100231";
            settings.ValidationToken = "token";
            settings.UpdateUrl = UserConfigSettings.OldUpdateUrl;
            settings.Save();
            // Clearing the four values first shows that Load reads them back from the file.
            settings.DownloadPath = settings.SerialNumber = settings.ValidationToken = settings.UpdateUrl = null;

            settings.Load();

            // An UpdateUrl saved as the old URL loads back as the default URL.
            Assert.Equal(("D:\\Restore", "IPC-100231", "token", UserConfigSettings.DefaultUpdateUrl),
                (settings.DownloadPath, settings.SerialNumber, settings.ValidationToken, settings.UpdateUrl));
        }
    }
}
