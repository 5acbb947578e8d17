/*
 * Base for scanners that collect files under a starting folder into a concurrent bag. Its shared
 * helpers classify files by extension and admit only picture, audio and video files above a size
 * threshold.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DuplicateFinder.FileSystem
{
    public abstract class FileListCreator
    {
        public abstract ConcurrentBag<FileInfo> GetFileList(string startingFolderPath, CancellationToken cancellationToken);               
        private readonly List<string> picture = new List<string>() { "jpg", "jpeg", "tiff", "tif", "bmp", "png", "gif", "3fr", "arw", "bay", "crw", "eip", "iiq", "mef", "mos", "mrw", "nef", "nrw", "obm", "orf", "pxn", "raf", "raw", "rwl", "rw2", "sr2", "srf", "srw", "x3f", "ico", "ps", "psd", "svg", "cr2" };
        private readonly List<string> audio = new List<string> { "mp3", "mpa", "wma", "wav", "aif", "aiff", "aifc", "m4a", "m4p", "ra", "m4b", "f4a", "mka", "m4r" };
        private readonly List<string> video = new List<string> { "mpg", "mpeg", "mov", "3gp", "3g2", "h264", "asf", "wmv", "avi", "divx", "dvr-ms", "flv", "f4v", "f4p", "f4b", "mkv", "k3d", "mp4", "qt", "m2p", "ogv", "rm", "m4v", "swf", "vob" };
        /// <summary>
        /// Strips leading dots and compares case-insensitively, checking pictures first, then
        /// audio, then video. .JPG yields Picture, while an unknown or empty extension yields
        /// Other.
        /// </summary>
        protected virtual FileInfo.FileType getFileType(string extension)
        {
            FileInfo.FileType _fileType = FileInfo.FileType.Other;
            if (picture.Contains(extension.TrimStart('.'), StringComparer.OrdinalIgnoreCase)) { _fileType = FileInfo.FileType.Picture; } else if (audio.Contains(extension.TrimStart('.'), StringComparer.OrdinalIgnoreCase)) { _fileType = FileInfo.FileType.Audio; } else if (video.Contains(extension.TrimStart('.'), StringComparer.OrdinalIgnoreCase)) { _fileType = FileInfo.FileType.Video; }
            return _fileType;
        }
        /// <summary>
        /// fileType is set even when null is returned, so a 150 KB png returns null with fileType
        /// Picture. Only media files longer than 204800 bytes return their System.IO.FileInfo.
        /// </summary>
        protected virtual System.IO.FileInfo GetFileInfoIfAllowed(string filePath, ref FileSystem.FileInfo.FileType fileType)
        {
            fileType = getFileType(Path.GetExtension(filePath));
            if (fileType != FileInfo.FileType.Other)
            {
                System.IO.FileInfo systemFileInfo = new System.IO.FileInfo(filePath);
                if (systemFileInfo.Length > 200 * 1024) // 200KB
                {
                    return systemFileInfo;
                }
            }

            return null;
        }
    }
}
