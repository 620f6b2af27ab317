/*
 * Downloads a list of files over SFTP on a worker thread. The token's key is written to a fresh
 * temp folder, used to log in to the host and port from app settings, and removed again whatever
 * happens. Files are fetched in list order into one local folder, each resumed from the length
 * already on disk. Progress reports carry per-file and overall fractions and an average speed. Any
 * failure is logged and returned as false instead of thrown.
 */
namespace UploadDownloadLibrary
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using MUDLibrary;
    using Renci.SshNet;
    using Serilog;

    /// <summary>
    /// Downloads the validation token's files over SFTP, logging in with the token's key.
    /// </summary>
    public class DownloadDataAccess
    {
        private const int BufferSize = 64 * 1024;

        /// <summary>
        /// Reports within a file are limited to one per 250 ms, and each file also gets one report
        /// when it finishes.
        /// </summary>
        private static readonly TimeSpan ReportInterval = TimeSpan.FromMilliseconds(250);

        private readonly IProgress<WinScpStatusReport> progress;

        public DownloadDataAccess(IProgress<WinScpStatusReport> progress)
        {
            this.progress = progress;
        }

        /// <summary>
        /// Downloads every file to the local download path, resuming files that are there in part.
        /// </summary>
        /// <returns>True when every file was downloaded.</returns>
        public async Task<bool> DownloadFiles(FileLocations fileLocations, AuthToken token)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Writing the key inside the try lets the finally remove it even when login or
                    // transfer fails. WriteAuthToken points PpkFullPath at the written copy.
                    token.WriteAuthToken(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
                    using (var keyFile = new PrivateKeyFile(token.PpkFullPath))
                    using (var client = new SftpClient(
                        ConfigurationManager.AppSettings["SftpHost"],
                        int.Parse(ConfigurationManager.AppSettings["SftpPort"]),
                        token.UserName,
                        keyFile))
                    {
                        // The host is trusted only when its SHA-256 fingerprint, prefixed with
                        // 'SHA256:', equals the configured value; otherwise Connect throws and the
                        // result is false.
                        client.HostKeyReceived += (sender, e) =>
                            e.CanTrust = "SHA256:" + e.FingerPrintSHA256 == ConfigurationManager.AppSettings["SftpHostKeyFingerprint"];
                        client.Connect();
                        Download(client, fileLocations);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "DownloadFiles");
                    return false;
                }
                finally
                {
                    token.CleanupAuthToken();
                }
            });
        }

        private void Download(SftpClient client, FileLocations fileLocations)
        {
            Directory.CreateDirectory(fileLocations.LocalDownloadPath);
            var files = fileLocations.FilesToDownload;
            // Every remote size is read before any file is written, so the overall fraction has a
            // fixed total. A missing remote file fails the whole call at this point.
            var sizes = files.Select(file => client.GetAttributes(file.RemotePath).Size).ToList();
            var totalSize = sizes.Sum();
            var stopwatch = Stopwatch.StartNew();
            var lastReport = TimeSpan.Zero;
            long bytesBefore = 0;
            long bytesTransferred = 0;

            for (var i = 0; i < files.Count; i++)
            {
                // bytesBefore holds the sizes of earlier files. With sizes 8 and 8 and 4 bytes of
                // the first already on disk, the first file's final report gives FileProgress 1
                // and OverallProgress 0.5. A zero size counts as complete. Speed is the bytes
                // moved in this call per second, with at least 1 ms assumed.
                void Report(long fileBytes)
                {
                    lastReport = stopwatch.Elapsed;
                    progress.Report(new WinScpStatusReport
                    {
                        Directory = fileLocations.LocalDownloadPath,
                        FileName = files[i].FileName,
                        FileSize = sizes[i],
                        FileProgress = sizes[i] == 0 ? 1 : (double)fileBytes / sizes[i],
                        OverallProgress = totalSize == 0 ? 1 : (double)(bytesBefore + fileBytes) / totalSize,
                        TransferSpeed = (int)(bytesTransferred / Math.Max(stopwatch.Elapsed.TotalSeconds, 0.001)),
                        FilesTransferred = i + 1,
                        TotalFilesToTransfer = files.Count,
                    });
                }

                // Append mode opens or creates the local file positioned at its end, so the bytes
                // already on disk are kept.
                using (var local = new FileStream(fileLocations.GetLocalDownloadPathForFile(files[i]), FileMode.Append))
                {
                    // A local file as long as the remote one, or longer, is left alone and not
                    // compared; only shorter files are fetched.
                    if (local.Length < sizes[i])
                    {
                        using (var remote = client.OpenRead(files[i].RemotePath))
                        {
                            // Reading resumes at the local length, so 4 bytes on disk of an 8-byte
                            // file fetch only bytes 4 to 7.
                            remote.Seek(local.Length, SeekOrigin.Begin);
                            var buffer = new byte[BufferSize];
                            int read;
                            while ((read = remote.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                local.Write(buffer, 0, read);
                                bytesTransferred += read;
                                if (stopwatch.Elapsed - lastReport >= ReportInterval)
                                {
                                    Report(local.Length);
                                }
                            }
                        }
                    }

                    Report(local.Length);
                    // The remote size is added rather than the local length, so the overall
                    // fraction stays measured against the remote total.
                    bytesBefore += sizes[i];
                }
            }
        }
    }
}
