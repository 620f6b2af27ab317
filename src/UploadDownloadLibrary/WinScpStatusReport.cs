namespace UploadDownloadLibrary
{
    /// <summary>
    /// Wrapper for winscp transfer progress report.
    /// This class wraps information from a winscp TransferOperationProgress / FileTransferProgress callback
    /// </summary>
    public class WinScpStatusReport
    {
        /// <summary>
        /// Gets or sets the Directory being processed as a string
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// Gets or sets FileName being processed
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets FileProgress
        /// </summary>
        public double FileProgress { get; set; }

        /// <summary>
        /// Gets or sets FileSize
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Gets or sets Overall transfer Progress
        /// </summary>
        public double OverallProgress { get; set; }

        /// <summary>
        /// Gets or sets the TransferSpeed
        /// </summary>
        public int TransferSpeed { get; set; }

        /// <summary>
        /// Gets or sets the file count for the whole transfer. Nothing here keeps it consistent
        /// with FilesTransferred or OverallProgress, so the code filling the report must set them
        /// together.
        /// </summary>
        public int TotalFilesToTransfer { get; set; }

        /// <summary>
        /// Gets or sets the files finished so far. It is not checked against TotalFilesToTransfer,
        /// and both stay zero if never set.
        /// </summary>
        public int FilesTransferred { get; set; }
    }
}
