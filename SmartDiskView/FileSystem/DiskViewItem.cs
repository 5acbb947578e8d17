/*
 * Builds an in-memory tree of a directory's contents with byte totals, by recursion inside the
 * constructors. A directory node builds its subdirectories first, then its files, and each
 * finished node adds its size to its parent. GetItem resets the static state shared by all nodes
 * and scans the root: the visited-directory set, the Kill flag and the progress callback. Each
 * node's SubItems holds directories first and then files, each group sorted largest first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SmartDiskView.FileSystem
{
    public class DiskViewItem
    {
        private static DiskViewItem Instance = null;

        /// <summary>
        /// When set, constructors return at once, which leaves nodes with Size 0 and null SubItems.
        /// </summary>
        public static bool Kill = false;
        private static readonly char PathSeparator = System.IO.Path.DirectorySeparatorChar;


        public DiskViewItem Parent { get; private set; }
        /// <summary>
        /// Rebuilt on every read by joining ancestor names with the platform separator, starting
        /// from the root's full name.
        /// </summary>
        public string Path
        {
            get
            {
                if (Parent != null)
                {
                    return Parent.Path + PathSeparator + OwnPath;
                }

                return OwnPath;
            }
        }
        public string OwnPath { get; private set; }
        public double Size { get; private set; }
        public List<DiskViewItem> SubItems { get; private set; }

        /// <summary>
        /// Directories already scanned in this run are skipped, compared without regard to case.
        /// </summary>
        private static HashSet<string> alreadyCheckedDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A file node adds its length to the parent at once. Its Parent is never null, because
        /// files are only created inside a directory node.
        /// </summary>
        private DiskViewItem(FileInfo fileInfo, DiskViewItem parent)
        {
            if (Kill)
            {
                return;
            }

            Parent = parent;
            OwnPath = fileInfo.Name;
            Size = fileInfo.Length;
            Parent.Size += Size;
        }

        public delegate void Delegate_AddAnalyzedSize(double size, string path);
        private static Delegate_AddAnalyzedSize AddAnalyzedSize;
        private DiskViewItem(DirectoryInfo dirInfo, DiskViewItem parent)
        {
            if (Kill)
            {
                return;
            }

            alreadyCheckedDirs.Add(dirInfo.FullName);
            Parent = parent;
            // For a drive root such as C:\, Name includes a backslash, which is removed here so
            // that Path joins cleanly.
            OwnPath = dirInfo.Name.Replace("\\", "");

            List <DiskViewItem> files = new List<DiskViewItem>();
            List<DiskViewItem> dirs = new List<DiskViewItem>();

            foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
            {
                if (!subDir.Attributes.HasFlag(FileAttributes.ReparsePoint))
                {
                    // A subdirectory that throws, for example on access denied, is left out and
                    // its bytes are not counted. Listing this directory itself is not guarded
                    // here.
                    try
                    {
                        if (!alreadyCheckedDirs.Contains(subDir.FullName))
                        {
                            dirs.Add(new DiskViewItem(subDir, this));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // At this point Size holds only the subdirectory totals, because each finished child
            // added to it. If subdirectories total 300 bytes and files 50, then 350 minus 300
            // reports 50: the bytes of the files directly in this directory.
            double subDirsSize = Size;

            foreach (FileInfo subFile in dirInfo.GetFiles())
            {
                try
                {
                    files.Add(new DiskViewItem(subFile, this));
                }
                catch (Exception)
                {

                }
            }

            AddAnalyzedSize?.Invoke((Size - subDirsSize), dirInfo.FullName);

            SubItems = new List<DiskViewItem>();

            if (dirs.Count > 0)
            {
                SubItems.AddRange(dirs.OrderByDescending(m => m.Size));
            }
            if (files.Count > 0)
            {
                SubItems.AddRange(files.OrderByDescending(m => m.Size));
            }

            if (Parent != null)
            {
                // Added after the whole subtree is summed, so each parent receives this
                // directory's full total once.
                Parent.Size += Size;
            }
        }

        /// <summary>
        /// Returns null when the path is not an existing directory. A null callback keeps the one
        /// from the previous call.
        /// </summary>
        public static DiskViewItem GetItem(string directoryPath, Delegate_AddAnalyzedSize addAnalyzedSize = null)
        {
            Kill = false;
            alreadyCheckedDirs.Clear();
            if (addAnalyzedSize != null)
            {
                DiskViewItem.AddAnalyzedSize = addAnalyzedSize;
            }
            if (Directory.Exists(directoryPath))
            { 
                Instance = new DiskViewItem(new DirectoryInfo(directoryPath), null);
                return Instance;
            }

            return null;
        }
    }
}
