/*
 * Builds a flat list of the files under a folder by walking it with the Directory APIs. It first
 * links FileSystemItem nodes up to the drive, so each node's GetPath yields a full path. It then
 * descends depth first, adding allowed files to a ConcurrentBag. Each folder's progress share is
 * split evenly between its subfolders and itself. Reports go to the target set by
 * SetProgressTarget, which must be set before GetFileList because AddProgress calls it without a
 * check. Reports are spaced at least 100 ms apart, and a false reply stops the walk.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DuplicateFinder.FileSystem
{
    public class FileListCreatorNotMft : FileListCreator
    {
        /// <summary>
        /// Replaced on every GetFileList call and filled by the recursion, so one instance serves
        /// one walk at a time.
        /// </summary>
        private ConcurrentBag<FileInfo> _fileList;
        private double progress = 0.0D;
        public delegate bool Delegate_SetProgress(double value, string text);

        private Delegate_SetProgress setProgress;
        /// <summary>
        /// Starting at tick 0 makes the first AddProgress call report at once.
        /// </summary>
        private DateTime lastProgressTime = new DateTime(0);
        private TimeSpan ProgressDelay = new TimeSpan(0, 0, 0, 0, 100);

        public FileListCreatorNotMft()
        {
           
        }
        public void SetProgressTarget(Delegate_SetProgress target)
        {
            setProgress = target;
        }
        public override ConcurrentBag<FileInfo> GetFileList(string startingFolderPath, CancellationToken cancellationToken = default)
        {
            _fileList = new ConcurrentBag<FileInfo>();

            DirectoryInfo startingFolder = new DirectoryInfo(startingFolderPath);

            // Rebuilds the ancestor chain. For C:\Data\Photos the start node is Photos, its parent
            // is Data, and the root "C:\" is trimmed to "C:" and marked as Drive, so GetPath gives
            // "C:\Data\Photos\".
            FileSystemItem fileSystemItem = new FileSystemItem()
            {
                Name = startingFolder.Name.TrimEnd('\\')
            };
            DirectoryInfo directoryInfo = startingFolder;
            FileSystemItem prev = fileSystemItem;
            while (directoryInfo.Parent != null)
            {
                directoryInfo = directoryInfo.Parent;
                if (directoryInfo.Parent == null)
                {
                    prev.Parent = new FileSystemItem()
                    {
                        Name = directoryInfo.Name.TrimEnd('\\'),
                        ItemType = FileSystemItem.FileSystemItemType.Drive
                    };
                }
                else
                {
                    prev.Parent = new FileSystemItem()
                    {
                        Name = directoryInfo.Name.TrimEnd('\\'),
                    };
                }
                prev = prev.Parent;
            }


            // Progress restarts from zero, and the whole tree shares a total of 1.
            progress = 0.0D;
            BuildChildTreeStructureRecursive(fileSystemItem, cancellationToken);
            return _fileList;
        }

        private void AttachFilesToTreeStructure(FileSystemItem folder, CancellationToken cancellationToken = default)
        {
            string path = folder.GetPath();
            var fileList = Directory.GetFiles(path);

            var progressText = string.Format(Properties.Resources.ProgressFile, path);

            foreach (var file in fileList)
            {
                // This check is outside the try, so cancellation escapes the catch-all below and
                // unwinds the walk.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    FileInfo.FileType type = FileInfo.FileType.Other;
                    // A null result means the base class rejected the file; its type is filled
                    // through the ref argument.
                    System.IO.FileInfo f = GetFileInfoIfAllowed(file, ref type);
                    if (f == null)
                    {
                        continue;
                    }

                    FileInfo fileInfo =
                        new FileInfo()
                        {
                            Name = f.Name,
                            Size = (ulong)f.Length,
                            CreationDate = f.CreationTime,
                            LastAccessDate = f.LastAccessTime,
                            LastWriteDate = f.LastWriteTime,
                            Parent = folder,
                            Type = type
                        };

                    _fileList.Add(fileInfo);
                }
                catch (Exception)
                {
                    continue;
                }
            }
        }

        private void AddProgress(double incprogress, string currentPath)
        {
            progress += incprogress;
            // Progress is still summed on every call, but the target is called only when 100 ms
            // have passed since the last report.
            if (DateTime.Now - ProgressDelay > lastProgressTime)
            {
                lastProgressTime = DateTime.Now;
                // A false return from the target throws OperationCanceledException, which unwinds
                // the recursion and GetFileList.
                if (!setProgress(progress, currentPath)) throw new OperationCanceledException();
            }
        }

        private void BuildChildTreeStructureRecursive(FileSystemItem folder, CancellationToken cancellationToken = default, double progressPart = 1)
        {
            string path = folder.GetPath();
            string progressText = string.Format(Properties.Resources.ProgressFile, path);

            // A folder that is not allowed adds its whole share and is not entered, so the total
            // still reaches 1.
            if (!CleanKeeper.Helpers.DirectoryChecker.IsDirectoryAllowed(path))
            {

                AddProgress(progressPart, progressText);
                return;
            }



            List<string> directoryList = null;
            try
            {
                // Only the top level is listed here; deeper levels come from the recursion. If
                // listing fails, the folder adds its whole share and returns.
                directoryList = Directory.EnumerateDirectories(path, "*", SearchOption.TopDirectoryOnly).ToList();
            }
            catch (Exception)
            {
                AddProgress(progressPart, progressText);
                return;
            }


            foreach (string p in directoryList)
            {
                DirectoryInfo info = new DirectoryInfo(p);
                // Reparse points such as junctions are not followed, which keeps link cycles out
                // of the recursion.
                if (info.Attributes.HasFlag(FileAttributes.ReparsePoint))
                {
                    continue;
                }

                FileSystemItem sub = new FileSystemItem()
                {
                    Name = Path.GetFileName(p),
                    Parent = folder
                };

                // Each child gets an equal slice, with one slice kept for this folder. With a
                // share of 1 and 3 subfolders, each child gets 0.25.
                BuildChildTreeStructureRecursive(sub, cancellationToken, progressPart / (directoryList.Count + 1));
            }

            // Files are collected after all subfolders, so the walk fills the bag bottom-up.
            AttachFilesToTreeStructure(folder, cancellationToken);
            if (directoryList != null)
            {
                // Adds the slice kept for this folder's own files, such as the remaining 0.25 in
                // the three-subfolder example.
                AddProgress(progressPart / (directoryList.Count + 1), progressText);
            }
            else
            {
                AddProgress(progressPart, progressText);
            }
        }
    }
}
