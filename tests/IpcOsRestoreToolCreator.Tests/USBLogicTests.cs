/*
 * Runs checks in a fresh temp folder on USBLogic's drive population and diskpart script,
 * UsbDrive's letter and size rules, file kinds and MD5 matching. The full-drive case links files
 * to /dev/full, so it needs a system that has that device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UploadDownloadLibrary;
using Xunit;

namespace IpcOsRestoreToolCreator.Tests
{
    public class USBLogicTests
    {
        private readonly string _root = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Creates the folder along with any missing parents and returns its full path.
        /// </summary>
        private string Folder(string name) => Directory.CreateDirectory(Path.Combine(_root, name)).FullName;

        /// <summary>
        /// Fills a download folder as a finished download would. Both archives are copies of
        /// Data/restore.7z and the rest are small text files. The remote list puts Win10.wim under
        /// an Images folder.
        /// </summary>
        private FileLocations DownloadedFiles()
        {
            var download = Folder("download");
            File.Copy(Path.Combine("Data", "restore.7z"), Path.Combine(download, "WinPE_Boot.7z"));
            File.Copy(Path.Combine("Data", "restore.7z"), Path.Combine(download, "Restore.7z"));
            File.WriteAllText(Path.Combine(download, "Win10.wim"), "image");
            File.WriteAllText(Path.Combine(download, "Settings.ini"), "[Restore]");
            File.WriteAllText(Path.Combine(download, "Checksums.md5"), "sums");
            var files = new FileLocations(download);
            files.AddFilesToDownload(new List<string> { "/os/WinPE_Boot.7z", "/os/Restore.7z", "/os/Images/Win10.wim", "/os/Settings.ini", "/os/Checksums.md5" });
            return files;
        }

        [Fact]
        public async Task PopulatePutsEveryFileWhereItBelongs()
        {
            var boot = Folder("boot");
            var data = Folder("data");

            Assert.True(await USBLogic.PopulateUsbDriveTask(DownloadedFiles(), boot, data, new Progress<string>(), new Progress<int>()));

            // Boot and data each get sources/restore.txt from the archives. The image goes to
            // Restoretool/Images and the ini to Restoretool on data. Boot holds only sources, and
            // no .md5 file reaches data.
            Assert.Equal("restore files\n", File.ReadAllText(Path.Combine(boot, "sources", "restore.txt")));
            Assert.Equal("restore files\n", File.ReadAllText(Path.Combine(data, "sources", "restore.txt")));
            Assert.Equal("image", File.ReadAllText(Path.Combine(data, "Restoretool", "Images", "Win10.wim")));
            Assert.Equal("[Restore]", File.ReadAllText(Path.Combine(data, "Restoretool", "Settings.ini")));
            Assert.Equal(new[] { "sources" }, Array.ConvertAll(Directory.GetFileSystemEntries(boot), Path.GetFileName));
            Assert.Empty(Directory.GetFiles(data, "*.md5", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task PopulateFailsOnAMissingDownload()
        {
            var files = DownloadedFiles();
            // Index 2 is Win10.wim, and its missing local copy must make population fail.
            File.Delete(files.GetLocalDownloadPathForFile(files.FilesToDownload[2]));

            Assert.False(await USBLogic.PopulateUsbDriveTask(files, Folder("boot"), Folder("data"), new Progress<string>(), new Progress<int>()));
        }

        [Fact]
        public async Task PopulateFailsWhenTheDriveIsFullOrAnArchiveIsCutShort()
        {
            var files = DownloadedFiles();
            var fullData = Folder("full-data");
            var fullBoot = Folder("full-boot");
            // Writing through a link to /dev/full fails with no space left, which acts as a full
            // data drive for Settings.ini and a full boot drive for restore.txt.
            File.CreateSymbolicLink(Path.Combine(Folder("full-data/Restoretool"), "Settings.ini"), "/dev/full");
            File.CreateSymbolicLink(Path.Combine(Folder("full-boot/sources"), "restore.txt"), "/dev/full");

            Assert.False(await USBLogic.PopulateUsbDriveTask(files, Folder("boot"), fullData, new Progress<string>(), new Progress<int>()));
            Assert.False(await USBLogic.PopulateUsbDriveTask(files, fullBoot, Folder("data"), new Progress<string>(), new Progress<int>()));

            var archive = files.GetLocalDownloadPathForFile(files.FilesToDownload[0]);
            // Cutting WinPE_Boot.7z to its first 100 bytes breaks the archive, so extraction must
            // fail.
            File.WriteAllBytes(archive, File.ReadAllBytes(archive)[..100]);

            Assert.False(await USBLogic.PopulateUsbDriveTask(files, Folder("boot"), Folder("data"), new Progress<string>(), new Progress<int>()));
        }

        [Fact]
        public async Task FormatRunsDiskpartOnTheSelectedDisk()
        {
            var drive = new UsbDrive(new DriveInfo(_root)) { DriveIndex = 7 };
            var scripts = Folder("scripts");

            // The task returns 0 and writes dpScript_d7.txt, named after disk index 7, into the
            // scripts folder.
            Assert.Equal(0, await USBLogic.FormatPartitionTask(scripts, drive, new Progress<string>()));
            Assert.StartsWith("SELECT DISK=7\n", File.ReadAllText(Path.Combine(scripts, "dpScript_d7.txt")));
        }

        [Fact]
        public void DataDriveIsTheFirstReadyPartition()
        {
            // A DriveInfo over a missing folder is not ready, so the letter is empty and both
            // sizes are 0.
            var unformatted = new UsbDrive(new DriveInfo(Path.Combine(_root, "missing")));
            var partition = new UsbDrive(new DriveInfo(_root));

            Assert.Equal(string.Empty, unformatted.GetDataDriveLetter);
            Assert.Equal(0, unformatted.TotalDriveSizeInMB);
            Assert.Equal(0, unformatted.TotalFreeSpaceInMB);

            unformatted.AddPartition(partition);

            // Once a ready partition is added, it is the first ready drive and supplies the
            // letter.
            Assert.Equal(partition.DriveLetter, unformatted.GetDataDriveLetter);
            Assert.InRange(partition.TotalFreeSpaceInMB, 1, partition.TotalDriveSizeInMB);
            // GB is MB divided by 1024 and rounded to one decimal, so 1536 MB gives 1.5.
            Assert.Equal(Math.Round(partition.TotalDriveSizeInMB / 1024.0, 1), partition.TotalDriveSizeInGB);
        }

        [Fact]
        public void FilesAreSortedByNameAndDownloadedIntoOneFolder()
        {
            var files = DownloadedFiles();
            // Kinds come from the extension, ignoring case, and images from an Images folder among
            // the parent folders; the order stays as added.
            var kinds = files.FilesToDownload.ConvertAll(file => (file.FileName, file.Is7zFile(), file.IsImageFile(), file.IsIniFile(), file.IsMd5File()));

            Assert.Equal(new[]
            {
                ("WinPE_Boot.7z", true, false, false, false),
                ("Restore.7z", true, false, false, false),
                ("Win10.wim", false, true, false, false),
                ("Settings.ini", false, false, true, false),
                ("Checksums.md5", false, false, false, true),
            }, kinds);
            Assert.Equal("Checksums.md5", Assert.Single(files.GetMd5Files()).FileName);
            // Only the file name is kept, so /os/Images/Win10.wim lands directly in the download
            // folder.
            Assert.Equal(Path.Combine(_root, "download", "Win10.wim"), files.GetLocalDownloadPathForFile(files.FilesToDownload[2]));
        }

        [Fact]
        public void Md5MatchesWhateverTheLetterCase()
        {
            var file = Path.Combine(_root, "abc.txt");
            File.WriteAllText(file, "abc");

            // The MD5 of "abc" matches in both lower and upper case, and changing its last digit
            // makes it fail.
            Assert.True(MD5Checker.VerifyMd5Hash(file, "900150983cd24fb0d6963f7d28e17f72"));
            Assert.True(MD5Checker.VerifyMd5Hash(file, "900150983CD24FB0D6963F7D28E17F72"));
            Assert.False(MD5Checker.VerifyMd5Hash(file, "900150983cd24fb0d6963f7d28e17f73"));
        }
    }
}
