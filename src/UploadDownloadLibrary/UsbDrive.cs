namespace UploadDownloadLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// A USB drive or partition, with the physical disk and partition indices that Windows reports for it.
    /// </summary>
    public class UsbDrive
    {
        private const long BytesPerMB = 1024 * 1024;

        private readonly DriveInfo driveInfo;

        private readonly List<UsbDrive> partitions = new List<UsbDrive>();

        public UsbDrive(DriveInfo driveInfo)
        {
            this.driveInfo = driveInfo;
        }

        public uint DriveIndex { get; set; }

        public uint PartitionIndex { get; set; }

        public string DeviceId { get; set; }

        public string DriveLetter => driveInfo.Name;

        /// <summary>
        /// Gets the drive letter of the restore partition: the first of this drive and its partitions that is ready, empty when none is.
        /// </summary>
        public string GetDataDriveLetter =>
            new[] { this }.Concat(partitions).FirstOrDefault(drive => drive.driveInfo.IsReady)?.DriveLetter ?? string.Empty;

        /// <summary>
        /// A drive that is not ready reports 0 rather than throwing. Integer division rounds down,
        /// so 1,572,863 bytes gives 1 MB.
        /// </summary>
        public long TotalDriveSizeInMB => (driveInfo.IsReady ? driveInfo.TotalSize : 0) / BytesPerMB;

        /// <summary>
        /// Works from the already rounded-down MB figure and keeps one decimal: 1536 MB gives 1.5
        /// GB, and 1000 MB gives 1.0 GB.
        /// </summary>
        public double TotalDriveSizeInGB => Math.Round(TotalDriveSizeInMB / 1024.0, 1);

        public long TotalFreeSpaceInMB => (driveInfo.IsReady ? driveInfo.TotalFreeSpace : 0) / BytesPerMB;

        /// <summary>
        /// DriveInfo throws when the volume label of a drive that is not ready is read, so the
        /// label is left empty then.
        /// </summary>
        public string ShortDescription => $"{DriveLetter} {(driveInfo.IsReady ? driveInfo.VolumeLabel : string.Empty)} {TotalDriveSizeInGB}GB";

        public void AddPartition(UsbDrive partition)
        {
            partitions.Add(partition);
        }

        public override string ToString()
        {
            return $"{ShortDescription} (Disk {DriveIndex}, Partition {PartitionIndex}, {DeviceId}, {partitions.Count} more partitions)";
        }
    }
}
