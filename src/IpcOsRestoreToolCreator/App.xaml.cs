/*
 * Starts the application by setting up a Serilog file log that rolls daily under the user's local
 * application data folder. It then points the shared user settings at a JSON file beside the log
 * and loads them, and shows the shell window with its view model. On exit it flushes the log.
 */
using IpcOsRestoreToolCreator.Utils;
using IpcOsRestoreToolCreator.ViewModels;
using IpcOsRestoreToolCreator.Views;
using Serilog;
using System;
using System.IO;
using System.Windows;

namespace IpcOsRestoreToolCreator
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var logFile = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "IpcOsRestoreToolCreator",
                "IpcOsRestoreToolCreator.log");
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(logFile, rollingInterval: RollingInterval.Day)
                .CreateLogger();
            Log.Information("IpcOsRestoreToolCreator Started");

            UserConfigSettings.Instance.LogDir = logFile;
            Directory.CreateDirectory(UserConfigSettings.Instance.LogDir);
            UserConfigSettings.Instance.SettingsPath = Path.Combine(UserConfigSettings.Instance.LogDir, "UserConfigSettings.json");
            // Settings are loaded before the shell view model is built, so any page that reads
            // UserConfigSettings.Instance sees the saved values.
            UserConfigSettings.Instance.Load();

            new ShellView { DataContext = new ShellViewModel() }.Show();
        }

        /// <summary>
        /// Flushing before the base exit writes any buffered log events to the file.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Log.CloseAndFlush();
            base.OnExit(e);
        }
    }
}
