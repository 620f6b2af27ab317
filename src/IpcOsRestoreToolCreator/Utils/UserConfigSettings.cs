/*
 * Holds one shared set of user settings that persists as JSON at SettingsPath, which must be set
 * before Load or Save does anything. Load copies the update address, download path, serial number
 * and validation token from the file into the shared instance. Save writes every public property
 * back. Both report failures in a message box and the log.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.IO;
using System.Windows;

namespace IpcOsRestoreToolCreator.Utils
{
    [Serializable()]
    public sealed class UserConfigSettings
    {
        public const string DefaultUpdateUrl = "https://restore.vendor.example";
        public const string OldUpdateUrl = "https://update.dev.vendor.example";
        public const string DevUpdateUrl =
            @"\\files.vendor.example\share\Development\IPC\!CrossPlatform\Software\OsDownload\IpcOsRestoreToolCreator";

        private string _updateUrl;
        private string _logDir;
        private string _downloadPath;
        private string _validationToken;
        private string _serialNumber = "";

        public static UserConfigSettings Instance { get; } = new UserConfigSettings();

        private UserConfigSettings()
        {
        }

        public string UpdateUrl
        {
            get
            {
                // A null or empty stored value, or the older update address, reads back as
                // DefaultUpdateUrl, so the older address is never returned even if it was saved.
                if (string.IsNullOrEmpty(_updateUrl)) return DefaultUpdateUrl;
                if (_updateUrl == OldUpdateUrl) return DefaultUpdateUrl;
                return _updateUrl;
            }
            set { _updateUrl = value; }
        }

        public string SettingsPath { get; set; }

        public string LogDir
        {
            get { return _logDir; }
            // Only the directory part of the assigned path is kept: assigning C:\Logs\app.log
            // stores C:\Logs.
            set { _logDir = Path.GetDirectoryName(value); }
        }

        public string DownloadPath
        {
            get { return _downloadPath; }
            set { _downloadPath = value; }
        }
        //Disabling warning that serialnumber should be nullable
        //I suspect the warning is a bug in the Code Analysis tooling
        //https://github.com/dotnet/roslyn/issues/41612
#pragma warning disable CS8603 // Possible null reference return.
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }
#pragma warning restore CS8603 // Possible null reference return.

        public string ValidationToken
        {
            get { return _validationToken; }
            set { _validationToken = value; }
        }


        public void Save()
        {
            // A null or empty path skips writing, whereas Load only checks for null.
            if (string.IsNullOrEmpty(SettingsPath))
            {
                Log.Warning("UserConfigSettings.Save: SettingsPath is empty");
                return;
            }

            try
            {
                // Serializes every public property, including SettingsPath and LogDir, which Load
                // does not read back.
                File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented));
            }
            catch (Exception e)
            {
                MessageBox.Show("UserConfigSettingsHelper.Save() threw exception: " + e.Message);
                Log.Error(e, "UserConfigSettingsHelper.Save()");
            }
        }

        public void Load()
        {
            // An empty path fails File.Exists below, so the call returns without changing
            // anything.
            if (SettingsPath == null) return;

            if (File.Exists(SettingsPath))
            {
                try
                {
                    // The file is read into a separate instance whose values are copied across,
                    // because the shared instance itself cannot be replaced.
                    var settings = JsonConvert.DeserializeObject<UserConfigSettings>(File.ReadAllText(SettingsPath));

                    if (settings == null) return;

                    // Reading settings.UpdateUrl already maps an empty or older stored address to
                    // DefaultUpdateUrl; SettingsPath and LogDir keep their current values.
                    UpdateUrl = settings.UpdateUrl;
                    _downloadPath = settings.DownloadPath;
                    _serialNumber = settings.SerialNumber;
                    _validationToken = settings.ValidationToken;
                }
                catch (Exception e)
                {
                    MessageBox.Show("UserConfigSettingsHelper.Load() threw exception: " + e.Message);
                    Log.Error(e, "UserConfigSettingsHelper.Load()");
                }
            }
        }
    }
}
