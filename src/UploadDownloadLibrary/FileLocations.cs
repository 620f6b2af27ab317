/*
 * Holds the ordered list of remote files and the single local folder they are downloaded into.
 * Local paths keep only each file's name, so '/os/Images/Win10.wim' lands as Win10.wim directly in
 * that folder.
 */
namespace UploadDownloadLibrary
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// The files to download and the local folder they are downloaded to.
    /// </summary>
    public class FileLocations
    {
        public FileLocations(string localDownloadPath)
        {
            LocalDownloadPath = localDownloadPath;
        }

        public string LocalDownloadPath { get; set; }

        public List<FileToDownload> FilesToDownload { get; } = new List<FileToDownload>();

        public void AddFilesToDownload(List<string> remotePaths)
        {
            FilesToDownload.AddRange(remotePaths.Select(remotePath => new FileToDownload(remotePath)));
        }

        public List<FileToDownload> GetMd5Files()
        {
            return FilesToDownload.Where(file => file.IsMd5File()).ToList();
        }

        public string GetLocalDownloadPathForFile(FileToDownload file)
        {
            // A null folder gives just the file name, which is relative to the working directory.
            // Two remote files with the same name map to one local path.
            return Path.Combine(LocalDownloadPath ?? string.Empty, file.FileName);
        }
    }
}
