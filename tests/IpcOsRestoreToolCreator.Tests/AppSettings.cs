/*
 * Runs a test with one appSettings value of the executable's config file changed. It saves the
 * file and refreshes the section so ConfigurationManager reads the new value, and restores the
 * earlier value afterwards even when the test fails.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;

namespace IpcOsRestoreToolCreator.Tests
{
    internal static class AppSettings
    {
        public static async Task With(string key, string value, Func<Task> test)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key must already exist; a missing key gives a null setting.
            var setting = config.AppSettings.Settings[key];
            var rightValue = setting.Value;
            try
            {
                setting.Value = value;
                config.Save();
                ConfigurationManager.RefreshSection("appSettings");

                await test();
            }
            finally
            {
                setting.Value = rightValue;
                config.Save();
                ConfigurationManager.RefreshSection("appSettings");
            }
        }
    }
}
