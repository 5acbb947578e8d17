/*
 * Scans one drive for media files on a background task and keeps the results in Files. StartCheck
 * launches Check, which rebuilds the list of folders to skip and walks the tree recursively
 * through CheckDirectory. During the walk it reports progress through throttled callbacks and
 * polls the cancel callback at every folder. A cancelled scan clears its results and leaves the
 * partition unchecked so it can be started again, while a completed one sets Checked, after which
 * Check does nothing. checkTask, Checked and progress are written by the scanning task and read
 * from the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LorvoTia.Core.Helpers;

namespace MediaFilesManager
{
    public class MediaPartition
    {
        public delegate void CheckDone();
        public delegate void SetProgressDelegate(double progress, string currentPath);
        public delegate bool IsCancelDelegate();

        /// <summary>
        /// Filled by the scan and emptied if the scan is cancelled.
        /// </summary>
        public List<MediaFile> Files { get; set; } = new List<MediaFile> { };
        private List<string> ExcludedFolders;
        private DriveInfo driveInfo;
        private bool Checked;
        private Task checkTask;
        private double progress;
        /// <summary>
        /// Starts at the minimum time, so the first progress report is never throttled.
        /// </summary>
        private DateTime lastProgressTime = new DateTime(0);
        /// <summary>
        /// Progress reports are sent at most once per 100 ms.
        /// </summary>
        private TimeSpan ProgressDelay = new TimeSpan(0, 0, 0, 0, 100);
        /// <summary>
        /// Ignores case, so a folder reached under two spellings is walked once.
        /// </summary>
        HashSet<string> alreadyCheckedDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public MediaPartition(DriveInfo drive)
        {
            this.driveInfo = drive;
        }

        public string Name { get { return this.driveInfo.Name; } }
        public string DisplayName { get { return string.Format(Properties.Resources.PartitionDisplayName, this.driveInfo.Name); } }
        public string DisplaySize
        {
            get
            {
                // Used space is total size minus total free space, and the third argument is that
                // amount as a percentage of the total.
                return
                    string.Format(
                        Properties.Resources.PartitionDisplaySize,
                        Globals.SizeInBytesToString((ulong)(driveInfo.TotalSize - driveInfo.TotalFreeSpace)),
                        Globals.SizeInBytesToString((ulong)driveInfo.TotalSize),
                        (double)(driveInfo.TotalSize - driveInfo.TotalFreeSpace) / (double)driveInfo.TotalSize * 100);
            }
        }
        public long Size { get { return driveInfo.TotalSize; } }
        public long UsedSpace { get { return driveInfo.TotalSize - driveInfo.TotalFreeSpace; } }
        public bool IsChecking
        {
            get
            {
                Task task = checkTask; // the scan sets the field to null when it ends
                if (task != null && IsChecked == false && task.Status == TaskStatus.Running)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsChecked { get { return Checked; } }

        public void StartCheck(CheckDone checkDone, IsCancelDelegate isCancel, SetProgressDelegate setProgress)
        {
            if (checkTask == null || checkTask.IsCompleted) // a quick scan ends before its task is stored
            {
                progress = 0;
                // Reports 1 at once, in the same percent scale AddProgress uses, before the first
                // throttled report.
                setProgress(1, "");
                // Runs the whole scan off the calling thread, so checkDone, isCancel and
                // setProgress are invoked from the task's thread.
                checkTask = Task.Factory.StartNew(() => { Check(checkDone, isCancel, setProgress); });
            }
        }

        private void AddProgress(SetProgressDelegate setProgress, double incprogress, string currentPath)
        {
            // progress is a fraction of the whole drive from 0 to 1 and is sent to setProgress as
            // a percentage. Increments made inside the 100 ms window are kept and appear in the
            // next report.
            this.progress += incprogress;

            if (DateTime.Now - ProgressDelay > lastProgressTime)
            {
                lastProgressTime = DateTime.Now;
                setProgress(this.progress * 100, currentPath);
            }
        }

        private void RebuildExcludedFolders()
        {
            // Special folders are lowercased to match the lowercase comparison in CheckDirectory.
            ExcludedFolders = new List<string> {
                        Environment.GetFolderPath(Environment.SpecialFolder.AdminTools).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonAdminTools).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonTemplates).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.Cookies).ToLower(), // Exception when listing
                        Environment.GetFolderPath(Environment.SpecialFolder.Favorites).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.Fonts).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.History).ToLower(), // Exception when listing
                        Environment.GetFolderPath(Environment.SpecialFolder.InternetCache).ToLower(), // Exception when listing
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.Programs).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.System).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.SystemX86).ToLower(),
                        Environment.GetFolderPath(Environment.SpecialFolder.Windows).ToLower(),
                    };

            ExcludedFolders.RemoveAll(m => !m.Contains(this.Name.ToLower())); // Remove all paths that aren't root in the current partition
            ExcludedFolders.RemoveAll(m => m.Equals(this.Name.ToLower())); // Remove the root in the current partition

            // Adds the recycle bin in the same lowercase form, for example "c:\$recycle.bin" for
            // drive C:\.
            ExcludedFolders.Add(this.Name.ToLower() + "$recycle.bin");
        }

        private void Check(CheckDone checkDone, IsCancelDelegate isCancel, SetProgressDelegate setProgress)
        {
            // An already scanned partition is left as it is, and checkDone is not called.
            if (Checked == false)
            {
                // Reset before each scan, so folders visited by a cancelled earlier scan are
                // walked again.
                alreadyCheckedDirectories.Clear();
                RebuildExcludedFolders();
                CheckDirectory(this.Name, isCancel, setProgress);

                if (isCancel != null && isCancel())
                {
                    // The partial result is discarded. Checked stays false, so StartCheck can
                    // rescan.
                    Files.Clear();
                }
                else
                {
                    Checked = true;
                }
                // Cleared before checkDone runs, so IsChecking is already false inside the
                // callback.
                checkTask = null;
                checkDone();
            }
        }

        /// <summary>
        /// progressPart is this folder's share of the whole drive, 1 for the root. It is split into
        /// Directories.Count + 1 equal parts: one per subfolder, passed down recursively, and one
        /// added after this folder's own files. A root with 3 subfolders gives each 0.25; a leaf
        /// subfolder adds its full 0.25 at the end, the root adds its last 0.25, and the total is
        /// 1.
        /// </summary>
        private void CheckDirectory(string directoryPath, IsCancelDelegate isCancel, SetProgressDelegate setProgress, double progressPart = 1)
        {
            if (isCancel != null && isCancel())
            {
                return;
            }

            // An excluded folder contributes its whole share at once. Its entry is then removed,
            // so each exclusion applies only to the first matching path.
            if (ExcludedFolders.Contains(directoryPath.ToLower()))
            {
                ExcludedFolders.Remove(directoryPath.ToLower());
                AddProgress(setProgress, progressPart, directoryPath);
                return;
            }

            DirectoryInfo dinfo = new DirectoryInfo(directoryPath);
            // Reparse points such as junctions and symbolic links are not followed.
            if (dinfo.Attributes.HasFlag(FileAttributes.ReparsePoint)) return;
            alreadyCheckedDirectories.Add(directoryPath);

            List<string> Directories = null;
            try
            {
                // Subfolders are listed up front. If that fails, for example on denied access, the
                // folder's whole share is counted and its files are not scanned.
                Directories = Directory.EnumerateDirectories(directoryPath, "*", SearchOption.TopDirectoryOnly).ToList<string>();
            }
            catch (Exception e)
            {
                AddProgress(setProgress, progressPart, directoryPath);
                return;
            }
            foreach (string DirectoryItem in Directories)
            {
                // Skips folders already walked in this scan.
                if (alreadyCheckedDirectories.Contains(DirectoryItem) == false)
                {
                    CheckDirectory(DirectoryItem, isCancel, setProgress, progressPart / (Directories.Count + 1));
                }
            }

            try
            {
                // Files are examined after all subfolders. A file that cannot be read is skipped,
                // and a failure while listing the folder skips its remaining files without
                // stopping the scan.
                foreach (string f in Directory.EnumerateFiles(directoryPath, "*.*", SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        var file = MediaFile.FromPath(f);
                        if (file != null)
                        {
                            Files.Add(file);
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
            }
            catch (Exception e)
            {

            }

            if (Directories != null)
            {
                AddProgress(setProgress, progressPart / (Directories.Count + 1), directoryPath);
            }
            else
            {
                AddProgress(setProgress, progressPart, directoryPath);
            }
        }

    }
}
