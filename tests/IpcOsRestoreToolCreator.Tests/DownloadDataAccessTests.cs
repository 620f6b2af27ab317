/*
 * Runs DownloadDataAccess against the SFTP host named in the app settings, using the temp "remote"
 * folder's absolute paths as remote paths. The host must therefore serve this machine's file
 * system, and the keys come from the folder named by SFTP_TEST_KEYS. The tests share the
 * AppSettings collection so a changed setting can't leak into parallel tests.
 */
using MUDLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UploadDownloadLibrary;
using Xunit;

namespace IpcOsRestoreToolCreator.Tests
{
    [Collection(nameof(AppSettings))]
    public class DownloadDataAccessTests
    {
        private readonly string _remote = Directory.CreateTempSubdirectory().FullName;
        private readonly string _local = Path.Combine(Directory.CreateTempSubdirectory().FullName, "download");
        private readonly Reports _reports = new Reports();

        /// <summary>
        /// Collects each report synchronously and in order, so the last one can be read right after
        /// the call.
        /// </summary>
        private class Reports : List<WinScpStatusReport>, IProgress<WinScpStatusReport>
        {
            public void Report(WinScpStatusReport value) => Add(value);
        }

        /// <summary>
        /// An empty folder name picks the key named after the current user at the top of the keys
        /// folder.
        /// </summary>
        private static AuthToken Key(string folder) =>
            new AuthToken(Path.Combine(Environment.GetEnvironmentVariable("SFTP_TEST_KEYS"), folder, Environment.UserName + ".ppk"));

        private FileLocations RemoteFiles(params (string Name, byte[] Bytes)[] files)
        {
            var locations = new FileLocations(_local);
            foreach (var (name, bytes) in files)
            {
                File.WriteAllBytes(Path.Combine(_remote, name), bytes);
                locations.AddFilesToDownload(new List<string> { Path.Combine(_remote, name) });
            }
            return locations;
        }

        [Fact]
        public async Task DownloadsEveryFileWithProgress()
        {
            // The fixed seed gives the same 300000 bytes each run, more than one 64 KiB read, so
            // several chunks are written.
            var image = new byte[300000];
            new Random(5).NextBytes(image);
            var files = RemoteFiles(("Win10.wim", image), ("Settings.ini", "[Restore]"u8.ToArray()), ("Checksums.md5", "sums"u8.ToArray()));
            var token = Key("");

            Assert.True(await new DownloadDataAccess(_reports).DownloadFiles(files, token));

            foreach (var file in files.FilesToDownload)
            {
                Assert.Equal(File.ReadAllBytes(file.RemotePath), File.ReadAllBytes(files.GetLocalDownloadPathForFile(file)));
            }
            var last = _reports[^1];
            // The last report is the last file's final one: 3 of 3 files, with both fractions at
            // 1.
            Assert.Equal(("Checksums.md5", 3, 3, 1.0, 1.0), (last.FileName, last.FilesTransferred, last.TotalFilesToTransfer, last.FileProgress, last.OverallProgress));
            Assert.Contains(_reports, report => report.FileName == "Win10.wim" && report.FileSize == image.Length && report.FileProgress == 1);
            // PpkFullPath now names the temp copy that DownloadFiles wrote, and that copy must be
            // gone.
            Assert.False(File.Exists(token.PpkFullPath));
        }

        [Fact]
        public async Task ResumesAPartialFileAndLeavesACompleteOne()
        {
            var files = RemoteFiles(("partial.bin", "ABCDEFGH"u8.ToArray()), ("complete.bin", "12345678"u8.ToArray()));
            Directory.CreateDirectory(_local);
            File.WriteAllText(Path.Combine(_local, "partial.bin"), "XXXX");
            File.WriteAllText(Path.Combine(_local, "complete.bin"), "abcdefgh");

            Assert.True(await new DownloadDataAccess(_reports).DownloadFiles(files, Key("")));

            // The four local bytes are kept, and only remote bytes 4 to 7 (EFGH) are appended.
            Assert.Equal("XXXXEFGH", File.ReadAllText(Path.Combine(_local, "partial.bin")));
            // A local file of the remote length is not fetched again, even though its content
            // differs.
            Assert.Equal("abcdefgh", File.ReadAllText(Path.Combine(_local, "complete.bin")));
        }

        [Fact]
        public async Task ARefusedKeyOrAnUnknownHostKeyFails()
        {
            var files = RemoteFiles(("Settings.ini", "[Restore]"u8.ToArray()));
            var token = Key("refused");

            Assert.False(await new DownloadDataAccess(_reports).DownloadFiles(files, token));
            await AppSettings.With("SftpHostKeyFingerprint", "SHA256:unknown",
                async () => Assert.False(await new DownloadDataAccess(_reports).DownloadFiles(files, Key(""))));

            Assert.False(File.Exists(token.PpkFullPath));
            // Both failures happen at connect, before any download starts, so no local file
            // appears.
            Assert.False(File.Exists(Path.Combine(_local, "Settings.ini")));
        }
    }
}
