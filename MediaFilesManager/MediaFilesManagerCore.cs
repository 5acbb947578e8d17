/*
 * Builds the list of drives to scan once, at construction, keeping only those
 * Globals.IsDriveInfoValid accepts. MinSize is the byte count a file must exceed to count as
 * media.
 */
using System.Collections.Generic;
using System.IO;
using LorvoTia.Core.Helpers;

namespace MediaFilesManager
{
    public class MediaFilesManagerCore
    {
        public static readonly long MinSize = 10485760; // 10MB
        public List<MediaPartition> Partitions { get; private set; } = new List<MediaPartition> { };

        public MediaFilesManagerCore()
        {
            foreach (DriveInfo DriveInfoItem in DriveInfo.GetDrives())
            {
                if (Globals.IsDriveInfoValid(DriveInfoItem))
                {
                    this.Partitions.Add(new MediaPartition(DriveInfoItem));
                }
            }
        }
    }
}
