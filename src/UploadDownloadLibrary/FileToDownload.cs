namespace UploadDownloadLibrary
{
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// One file of the validation token's list, by the remote path it is downloaded from.
    /// </summary>
    public class FileToDownload
    {
        private const string ImageDirectory = "Images";

        public FileToDownload(string remotePath)
        {
            RemotePath = remotePath;
        }

        public string RemotePath { get; }

        public string FileName => Path.GetFileName(RemotePath);

        public bool Is7zFile() => HasExtension(".7z");

        public bool IsIniFile() => HasExtension(".ini");

        public bool IsMd5File() => HasExtension(".md5");

        /// <summary>
        /// Images are the files that the token lists in an Images folder; they go to the same folder under Restoretool.
        /// </summary>
        public bool IsImageFile() =>
            RemotePath.Split('/', '\\').Reverse().Skip(1).Contains(ImageDirectory, StringComparer.OrdinalIgnoreCase);

        public string GetImageDirectory() => ImageDirectory;

        /// <summary>
        /// Case-insensitive and compares the last extension only, e.g. "a.tar.7Z" counts as .7z.
        /// </summary>
        private bool HasExtension(string extension) =>
            string.Equals(Path.GetExtension(RemotePath), extension, StringComparison.OrdinalIgnoreCase);
    }
}
