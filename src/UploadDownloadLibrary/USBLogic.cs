namespace UploadDownloadLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Serilog;
    using SharpCompress.Archives;
    using SharpCompress.Common;
    using SharpCompress.Readers;

    /// <summary>
    /// The USB logic.
    /// </summary>
    public class USBLogic
    {
        /// <summary>
        /// Wait before the single diskpart retry, 30 seconds.
        /// </summary>
        private const int MillisecondsTimeout = 30000;

        /// <summary>
        /// Shared by every call. Each Task entry point overwrites it, so overlapping operations all
        /// report to the progress set last.
        /// </summary>
        public static IProgress<string> ProgressObject { get; set; }

        public static IProgress<int> ProgressPercentObject { get; set; }

        /// <summary>
        /// Finds the usb physical drive.
        /// Returns a List of UsbDrive objects, representing the physical USB drives attached, in the order that they are listed in Windows Disk Management.
        /// </summary>
        /// <returns>List of UsbDrive objects</returns>
        public static List<UsbDrive> FindUsbPhysicalDrives()
        {
            Log.Debug("FindUsbPhysicalDrives");
            // Ordering by partition puts every partition-0 entry first, so its disk exists before
            // children attach. A child whose disk has no lettered partition 0 is dropped.
            var driveList = FindUsbLogicalDrives().OrderBy(c => c.PartitionIndex);

            var driveListResult = new List<UsbDrive>();
            foreach (var drive in driveList)
            {
                if (drive.PartitionIndex == 0)
                {
                    // add physical drive object to base list.
                    driveListResult.Add(drive);
                }

                // if this is a child partition, add it to partition list.
                if (drive.PartitionIndex > 0)
                {
                    foreach (var uDrive in driveListResult)
                    {
                        if (uDrive.DriveIndex == drive.DriveIndex)
                        {
                            uDrive.AddPartition(drive);
                        }
                    }
                }
            }

            Log.Debug("FindUsbPhysicalDrives: Found {UsbDriveList}", driveListResult);
            return driveListResult;
        }

        /// <summary>
        /// Finds the usb logical drives.
        /// Returns a List of all USB drives/partitions attached.
        /// </summary>
        /// <returns>List of each logical partition drive found.</returns>
        public static List<UsbDrive> FindUsbLogicalDrives()
        {
            Log.Debug("FindUsbLogicalDrives");

            var usbDriveList = new List<UsbDrive>();

            // get list of usb drives
            var usbDrives = GetUsbDriveInfoList();
            foreach (var usbDrive in usbDrives)
            {
                // Get partition information for this drive.
                var driveP = GetPartitionInfo(usbDrive);

                // add this object to the base list
                usbDriveList.Add(driveP);

                Log.Debug("FindUsbLogicalDrives: Found Partition: {PartitionInfo}", driveP);
            }

            Log.Debug("FindUsbLogicalDrives: Found {UsbDriveList}", usbDriveList);
            return usbDriveList;
        }

        /// <summary>
        /// Gets the logical disk drives that are type 'Removable'
        /// </summary>
        /// <returns>A list of USB drives attached</returns>
        private static List<DriveInfo> GetUsbDriveInfoList()
        {
            Log.Debug("GetUsbDriveinfoList");
            // Only volumes Windows reports as Removable are listed. USB disks reported as Fixed
            // are not.
            List<DriveInfo> drives = DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Removable).ToList();

            Log.Debug("GetUsbDriveInfoList: Found {UsbDriveList}", drives);
            return drives;
        }

        /// <summary>
        /// Queries the DriveInfo and returns object containing physical drive and partition indices.
        /// </summary>
        /// <param name="driveInfo">DriveInfo object to query.</param>
        /// <returns>UsbDrive object containing queried information.</returns>
        private static UsbDrive GetPartitionInfo(DriveInfo driveInfo)
        {
            // "E:\" becomes "E:", the DeviceID form that Win32_LogicalDisk uses.
            var driveLetter = driveInfo.Name.Trim('\\');
            var result = new UsbDrive(driveInfo);
            // The doubled braces are string.Format escapes and produce the literal braces of the
            // WMI path.
            string query = string.Format(
                "ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{0}'}} WHERE ResultClass = Win32_DiskPartition", driveLetter);

            using (ManagementObjectSearcher mos = new ManagementObjectSearcher(query))
            {
                // If several partitions are returned, the last one wins. If none are returned, the
                // indices keep whatever the UsbDrive constructor set.
                foreach (ManagementBaseObject mboItem in mos.Get())
                {
                    // WMI returns these as boxed uint32, and unboxing needs exactly uint.
                    result.DriveIndex = (uint)mboItem["DiskIndex"];
                    result.PartitionIndex = (uint)mboItem["Index"];
                    result.DeviceId = mboItem["DeviceId"].ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Finds a drive letter by drive and partition number.
        /// </summary>
        /// <param name="drives">List of UsbDrive objects to find the drive letter in.</param>
        /// <param name="driveNumber">USB drive number as reported by 'list disk'.</param>
        /// <param name="partition">USB drive partition number as reported by 'list partition'.</param>
        /// <returns>string containing Drive letter</returns>
        public static string FindDriveVolume(List<UsbDrive> drives, int driveNumber, int partition)
        {
            foreach (var usbDrive in drives)
            {
                // driveNumber is widened for comparison with the uint index, so a negative number
                // never matches. Returns null when nothing matches.
                if (usbDrive.DriveIndex == driveNumber && usbDrive.PartitionIndex == partition)
                {
                    return usbDrive.DriveLetter;
                }
            }

            return null;
        }

        /// <summary>
        /// Formats the configured partition.
        /// </summary>
        /// <param name="tempPath">Path to write diskpart script file to.</param>
        /// <param name="usbDrive">UsbDrive to work on.</param>
        /// <param name="progress">Action to take on progress callback.</param>
        /// <returns>Status of tool execution</returns>
        public static async Task<int> FormatPartitionTask(string tempPath, UsbDrive usbDrive, IProgress<string> progress)
        {
            // Set before Task.Run so the worker reports to this caller's progress.
            ProgressObject = progress;
            return await Task.Run(() => FormatPartition(tempPath, usbDrive));
        }

        /// <summary>
        /// Formats the configured partition.
        /// </summary>
        /// <param name="tempPath">Path to write diskpart script file in.</param>
        /// <param name="usbDrive">UsbDrive to work on.</param>
        /// <returns>Status of tool execution</returns>
        private static int FormatPartition(string tempPath, UsbDrive usbDrive)
        {
            int result = 0;
            var diskNumber = usbDrive.DriveIndex;

            try
            {
                Directory.CreateDirectory(tempPath);
                // One script per disk number, e.g. disk 2 uses dpScript_d2.txt. A script left from
                // an earlier run is removed first.
                string scriptFilePath = Path.Combine(tempPath, $"dpScript_d{diskNumber}.txt");

                // Delete if exists
                if (File.Exists(scriptFilePath))
                {
                    File.Delete(scriptFilePath);
                }

                // Write the commands
                string script = $"SELECT DISK={diskNumber}\nSELECT PARTITION=1\nFORMAT FS=FAT32 QUICK LABEL=\"ZALVETRA\"\nASSIGN\nACTIVE\nEXIT\n";
                File.WriteAllText(scriptFilePath, script);

                // launch diskpart utility to run the script
                ProgressObject.Report("Starting Diskpart script");
                Log.Information("Starting Diskpart script: {scriptFilePath}", scriptFilePath);

                // A nonzero exit code gets exactly one retry after the delay. The retry's code is
                // what gets returned.
                result = CallDiskpartFunction(scriptFilePath);

                if (result != 0)
                {
                    ProgressObject.Report($"Re-Starting Diskpart script with {MillisecondsTimeout / 1000} second delay");
                    Log.Information("Re-Starting Diskpart script: {scriptFilePath} with { delay } second delay", scriptFilePath, MillisecondsTimeout / 1000);
                    // Blocks only the worker thread, because this method runs inside Task.Run.
                    Thread.Sleep(MillisecondsTimeout);
                    result = CallDiskpartFunction(scriptFilePath);
                }

                Log.Information("USBLogic CreateOnePartition ran! Result: { result }", result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "CreateOnePartition:");
                // -3 marks an exception thrown here, as opposed to a diskpart exit code.
                result = -3;
            }

            return result;
        }

        private static int CallDiskpartFunction(string scriptFilePath)
        {
            var ec = 0;
            var output = ExecuteDiskpartCommand(scriptFilePath, ref ec);
            if (ec != 0)
            {
                Log.Warning("ExecuteDiskpartCommand returned: {exitcode}", ec);
            }

            ProgressObject.Report($"Diskpart script result was: {ec} : {(ec == 0 ? "Successful" : "Failed")}");
            Log.Information("Diskpart script output: " + output);
            return ec;
        }

        /// <summary>
        /// Calls diskpart.exe with the specified script.
        /// </summary>
        /// <param name="DiskpartScript">Path to file containing diskpart commands.</param>
        /// <param name="ExitCode">Diskpart execution exit code.</param>
        /// <returns>Stdout from diskpart utility containing progress/result information.</returns>
        private static string ExecuteDiskpartCommand(string DiskpartScript, ref int ExitCode)
        {
            var si = new ProcessStartInfo(
                                "diskpart.exe",
                                "/s \"" + DiskpartScript + "\"")
            {
                CreateNoWindow = false,
                WindowStyle = ProcessWindowStyle.Normal,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };

            var p = Process.Start(si);
            // Stdout is read to the end before WaitForExit, so diskpart cannot stall on a full
            // output pipe.
            string returnStr = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            ExitCode = p.ExitCode;
            p.Close();

            return returnStr;
        }

        /// <summary>
        /// Copies file to usb drive
        /// </summary>
        /// <param name="filesToDownload">List of files to download</param>
        /// <param name="bootDriveLetter">Boot Partition drive letter.</param>
        /// <param name="dataDriveLetter">Restore Partition drive letter.</param>
        /// <param name="progressString">Progress callback.</param>
        /// <param name="progressPercent">Percentage callback.</param>
        /// <returns>True for success, false for file missing or copy failed.</returns>
        public static async Task<bool> PopulateUsbDriveTask(FileLocations filesToDownload, string bootDriveLetter, string dataDriveLetter, IProgress<string> progressString, IProgress<int> progressPercent)
        {
            ProgressObject = progressString;
            ProgressPercentObject = progressPercent;
            return await Task.Run(() => PopulateUsbDrive(filesToDownload, bootDriveLetter, dataDriveLetter));
        }

        /// <summary>
        /// Copies file to usb drive
        /// </summary>
        /// <param name="filesToDownload">List of files to download</param>
        /// <param name="bootDriveLetter">Boot Partition drive letter.</param>
        /// <param name="dataDriveLetter">Restore Partition drive letter.</param>
        /// <returns>True for success, false for file missing or copy failed.</returns>
        private static bool PopulateUsbDrive(FileLocations filesToDownload, string bootDriveLetter, string dataDriveLetter)
        {
            Log.Information("Populate USB Drive: Boot:{bootPartition}, Data:{restorePartition}", bootDriveLetter, dataDriveLetter);

            // A null or empty list fails before anything is written to the drive.
            if (filesToDownload == null ||
                filesToDownload.FilesToDownload == null ||
                filesToDownload.FilesToDownload.Count == 0)
            {
                ProgressObject.Report("No file list to copy.");
                Log.Warning("PopulateUsbDrive has no files to copy.");
                return false;
            }

            foreach (var file in filesToDownload.FilesToDownload)
            {
                var fileName = file.FileName;
                // Files go to the data partition unless they match a rule below.
                var dest = dataDriveLetter;
                var path = filesToDownload.GetLocalDownloadPathForFile(file);
                var copied = true;
                // One missing local file stops the whole run. Files already copied stay on the
                // drive.
                if (!File.Exists(path))
                {
                    ProgressObject.Report($"File is missing: {path}");
                    Log.Warning("PopulateUsbDrive: File is missing: {file}", path);
                    ProgressObject.Report($"{DateTime.Now} Populating USB drive failed.");
                    return false;
                }

                // Case-sensitive match anywhere in the name, e.g. "WinPE_x64.7z" goes to the boot
                // partition.
                if (fileName.Contains("WinPE_"))
                {
                    // Winpe goes on boot partition
                    dest = bootDriveLetter;
                }

                // Order matters: a .7z file in an Images folder is extracted, not copied as an
                // image.
                if (file.Is7zFile())
                {
                    ProgressObject.Report($"{DateTime.Now} Extracting {fileName} to {dest}");
                    copied = ExtractCompressedFileToDest(path, dest);
                }
                else if (file.IsImageFile())
                {
                    // Images go under Restoretool\Images on the chosen partition.
                    var outFileDir = file.GetImageDirectory();
                    string outFilePath = Path.Combine(dest, "Restoretool", outFileDir);
                    ProgressObject.Report($"{DateTime.Now} Copying Image file {fileName} to {outFilePath}");
                    copied = CopyFileToUsbDrive(path, outFilePath);
                }
                else if (file.IsIniFile())
                {
                    string outFilePath = Path.Combine(dest, "Restoretool");
                    ProgressObject.Report($"{DateTime.Now} Copying Ini file {fileName} to {outFilePath}");
                    copied = CopyFileToUsbDrive(path, outFilePath);
                }
                else if (file.IsMd5File())
                {
                    // MD5 files stay in the download folder only. copied stays true, so they never
                    // fail the run.
                    Log.Debug("INFO: Skipping copy of {FileName} to {dest}", fileName, dest);
                }
                else
                {
                    Log.Warning("WARNING: Undefined behavior! Copying {FileName} to {dest}", fileName, dest);
                    ProgressObject.Report($"{DateTime.Now} WARNING! copying unrecognized file {fileName} to {dest}");
                    // Unrecognized files are copied to the partition root.
                    copied = CopyFileToUsbDrive(path, dest);
                }

                if (!copied)
                {
                    ProgressObject.Report($"{DateTime.Now} Populating USB drive failed.");
                    return false;
                }
            }

            ProgressObject.Report($"{DateTime.Now} Done Populating USB drive");
            return true;
        }

        /// <summary>
        /// Copies file to drive.
        /// </summary>
        /// <param name="files">List of files, full path, to be copied.</param>
        /// <param name="dest">Path to copy file to.</param>
        /// <returns>Always false.</returns>
        private static bool CopyFilesToUsbDrive(List<string> files, string dest)
        {
            bool result = false;

            foreach (var file in files)
            {
                CopyFileToUsbDrive(file, dest);
            }

            return result;
        }

        /// <summary>
        /// Copies file from source to dest
        /// </summary>
        /// <param name="srcFile">Source file, full path</param>
        /// <param name="destDir">Destination directory to copy the file to.</param>
        /// <returns>True if file copied, False for error.</returns>
        public static bool CopyFileToUsbDrive(string srcFile, string destDir)
        {
            // Errors are reported through ProgressObject and returned as false, never thrown.
            bool result = true;

            string filename = Path.GetFileName(srcFile);

            var destPath = Path.Combine(destDir, filename);

            try
            {
                Directory.CreateDirectory(destDir);

                var dll = new DllCopyFileEX();

                // Uses the shared percent progress set by PopulateUsbDriveTask. XCopy skips
                // reporting when it is null.
                dll.XCopy(srcFile, destPath, ProgressPercentObject);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                ProgressObject.Report($"{DateTime.Now} File Copy Failed: '{ex.Message}' while copying file '{srcFile}' to '{destDir}'.");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Extracts compressed file contents to destination directory.
        /// </summary>
        /// <param name="compressedFile">Source compressed file, full path.</param>
        /// <param name="destDir">Destination directory for compressed file contents.</param>
        /// <returns>True if extracted, False for error.</returns>
        private static bool ExtractCompressedFileToDest(string compressedFile, string destDir)
        {
            try
            {
                using (Stream stream = File.OpenRead(compressedFile))
                {
                    using (var archive = ArchiveFactory.Open(stream))
                    {
                        // Entries are counted in a pass before extraction. An archive with no
                        // entries never enters the loop, so the division below never sees zero.
                        long totalEntries = archive.Entries.Count();
                        long processedEntries = 0;
                        int lastPctDone = 0;
                        DateTime logtime = DateTime.Now;

                        foreach (var entry in archive.Entries)
                        {
                            processedEntries++;
                            // logtime moves one second ahead only when a report is sent, which
                            // limits reports to about one per second.
                            if (logtime <= DateTime.Now)
                            {
                                // E.g. 50 of 200 entries gives 25.
                                int pctDone = (int)((processedEntries * 100) / totalEntries);
                                if (lastPctDone != pctDone)
                                {
                                    logtime = DateTime.Now.AddSeconds(1);
                                    ProgressPercentObject.Report(pctDone);
                                }
                            }

                            // Directory entries are skipped because ExtractFullPath creates each
                            // file's folders. Empty folders in the archive are therefore not
                            // created.
                            if (!entry.IsDirectory)
                            {
                                var extractionOptions = new ExtractionOptions()
                                {
                                    ExtractFullPath = true,
                                    Overwrite = true,
                                };
                                entry.WriteToDirectory(destDir, extractionOptions);
                            }
                        }

                        // 100 is sent even when the last throttled report was lower.
                        ProgressPercentObject.Report(100);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Files extracted before the failure stay in destDir.
                ProgressObject.Report("File extraction Failed: '" + e.Message + "' while extracting file '" + compressedFile + "' to '" + destDir + "'.");
                return false;
            }
        }
    }
}
