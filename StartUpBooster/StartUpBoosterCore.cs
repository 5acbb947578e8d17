/*
 * Collects programs that Windows starts at logon from startup folders, Run registry keys and
 * logon-triggered scheduled tasks into one Items list of StartUpEntry objects, then sorts it and
 * counts the active Bad ones. Solve, Boost and BoostCandidates work only on what the last Check
 * left in Items. Solve switches off active Bad entries through their IsActive setter. Boost closes
 * the running processes of active entries that are not Important or Hidden, and later relaunches
 * them from their saved command lines. Progress is reported as one value from 0 to 1, with the
 * three scan phases covering about 0.3 each.
 */
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LorvoTia.Core.Helpers;
using Registry = Microsoft.Win32.Registry;

namespace StartUpBooster
{
    public class StartUpBoosterCore
    {
        public delegate bool IsCancelDelegate();

        public delegate void SetProgressDelegate(double progress);

        /// <summary>
        /// SortItems hands this to every entry, so later changes made through IsActive are logged
        /// in one report.
        /// </summary>
        private LorvoTia.Core.Helpers.Report Report = LorvoTia.Core.Helpers.Report.GetReport(Properties.Resources.SmartCheckName, Properties.Resources.SmartCheckDescription);

        public List<StartUpEntry> Items { get; private set; } = new List<StartUpEntry>();

        /// <summary>
        /// Kept from the last Check so the private scan methods can report finer progress inside
        /// their phase; it is null when Boost starts a scan itself.
        /// </summary>
        private SetProgressDelegate internalSetProgress;
        /// <summary>
        /// Command lines of programs closed by Boost(true), each stored once; Boost(false) replays
        /// them and then empties the list.
        /// </summary>
        private List<string> _boostedProcesses = new List<string>();

        public int Check(IsCancelDelegate isCancel, SetProgressDelegate setProgress)
        {
            internalSetProgress = setProgress;

            // Each Check rebuilds the list from scratch, so entries from an earlier run, and any
            // state set on them, are dropped.
            Items.Clear();

            CheckStartUpFolder();
            setProgress?.Invoke(0.3);
            // A cancel only skips the remaining phases; whatever was found so far is still sorted
            // and counted.
            if (isCancel?.Invoke() != true) CheckRegistry();
            setProgress?.Invoke(0.6);
            if (isCancel?.Invoke() != true) CheckScheduler();
            setProgress?.Invoke(0.9);

            return SortItems();
        }

        /// <summary>
        /// sorts the found entries by category and name, marks where a category begins, returns the count of active bad entries
        /// </summary>
        internal int SortItems()
        {
            int unsafeEntries = 0;

            // Counts only Bad entries that are still active; Bad entries already moved to a backup
            // location are listed but not counted.
            foreach (StartUpEntry e in Items)
            {
                e.Report = Report;
                if (e.Category == StartUpEntry.eStartUpCategory.Bad)
                {
                    if (e.IsActive)
                    {
                        unsafeEntries++;
                    }
                }
            }

            // sorted in place: the details control shows this list
            List<StartUpEntry> sorted = Items.OrderBy(m => m.DisplayName).OrderBy(m => m.Category).ToList();
            // LINQ OrderBy is stable, so the later sort by Category keeps the name order inside
            // each category, and the list runs Bad, Hidden, Unknown, Important in enum order; the
            // result is copied back into the same list object.
            Items.Clear();
            Items.AddRange(sorted);

            if (Items.Count > 0)
            {
                // Starts at 1 so the first entry never gets a separator; an entry gets one when
                // its category differs from the entry before it, e.g. categories Bad, Bad, Hidden
                // mark only the third.
                for (int i = 1; i < Items.Count; i++)
                {
                    if (Items[i].Category != Items[i - 1].Category)
                    {
                        Items[i].DisplaySeparator = true;
                    }
                }
            }

            return unsafeEntries;
        }

        public int Solve(IsCancelDelegate isCancel, SetProgressDelegate setProgress)
        {
            // Counts from 1 so the last entry reports exactly 1.0; e.g. with 4 entries progress
            // goes 0.25, 0.5, 0.75, 1.0.
            int progress = 1;

            foreach (StartUpEntry e in Items)
            {
                if (isCancel()) break; // what is left still counts
                if (e.Category == StartUpEntry.eStartUpCategory.Bad)
                {
                    if (e.IsActive)
                    {
                        // The setter tries to move the entry to its backup place and stays true if
                        // that fails, so the count returned below reflects real outcomes.
                        e.IsActive = false;
                    }
                }

                setProgress.Invoke((double)progress / Items.Count);
                progress++;
            }

            return Items.Count(e => e.Category == StartUpEntry.eStartUpCategory.Bad && e.IsActive);
        }

        public void Boost(bool active)
        {
            if (active)
            {
                // Boost can run without a prior Check; this scan gets no delegates, so it cannot
                // be cancelled and reports no progress.
                if (Items.Count == 0)
                {
                    Check(null, null);
                }

                foreach (StartUpEntry e in BoostCandidates)
                {
                    // Any failure, such as a process that has exited or whose main module cannot
                    // be read, silently skips the rest of this entry.
                    try
                    {
                        // Finds processes by the target's file name without extension, e.g.
                        // c:\apps\tool.exe gives tool; the full-path comparison below then leaves
                        // a same-named program in another folder running.
                        Process[] procs = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Path.GetFileName(e.TargetPath)));

                        if (procs.Length > 0)
                        {
                            foreach (Process p in procs)
                            {
                                using (p) // the handle is released whether or not it was closed
                                {
                                    string path = p.MainModule.FileName;
                                    if (path.Equals(e.TargetPath, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Asks the program to close its main window first and
                                        // kills it only when that request fails, e.g. when it has
                                        // no main window.
                                        if (!p.CloseMainWindow())
                                        {
                                            p.Kill();
                                        }

                                        // The command line is stored rather than the path, so the
                                        // relaunch keeps the original arguments; it is kept once
                                        // even when several processes matched.
                                        if (!_boostedProcesses.Contains(e.CommandLine))
                                        {
                                            _boostedProcesses.Add(e.CommandLine);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                foreach (string comLine in _boostedProcesses)
                {
                    // Each saved command line runs through cmd /C without a window; the process
                    // object is disposed right after start, without waiting for it.
                    using (Process cmd = new Process())
                    {
                        cmd.StartInfo.FileName = "cmd.exe";
                        cmd.StartInfo.CreateNoWindow = true;
                        cmd.StartInfo.UseShellExecute = false;
                        cmd.StartInfo.Arguments = "/C \"" + comLine + "\"";
                        cmd.Start();
                    }
                }

                _boostedProcesses.Clear();
            }
        }

        /// <summary>
        /// the active entries whose programs a boost closes
        /// </summary>
        internal IEnumerable<StartUpEntry> BoostCandidates
        {
            get
            {
                // Important and Hidden entries are never closed; active Bad and Unknown ones are.
                return Items.Where(e => e.IsActive && e.Category != StartUpEntry.eStartUpCategory.Important && e.Category != StartUpEntry.eStartUpCategory.Hidden);
            }
        }

        private int CheckStartUpFolder()
        {
            // The method returns how many entries this pass added, found by comparing the list
            // size before and after.
            int oldCount = Items.Count;

            List<string> StartPaths = new List<string>();

            StartPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.Startup));
            StartPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup));
            StartPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu));
            StartPaths.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu));
            // The backup folder is scanned too, so entries switched off earlier show up again;
            // FromFile marks them inactive.
            StartPaths.Add(StartUpEntry.BackUpPath);

            int i = 1;

            foreach (string startup in StartPaths)
            {
                if (!string.IsNullOrEmpty(startup))
                {
                    if (Directory.Exists(startup))
                    {
                        // Only files directly inside each folder are read; subfolders are not
                        // entered.
                        foreach (string fn in Directory.EnumerateFiles(startup, "*.*", SearchOption.TopDirectoryOnly))
                        {
                            try
                            {
                                StartUpEntry entry = StartUpEntry.FromFile(fn);
                                if (entry != null)
                                {
                                    Items.Add(entry);
                                }
                            }
                            catch (Exception x)
                            {
                                Logger.Instance.Error("Startup - CheckStartUpFolder");
                                Logger.Instance.Exception(x, "CheckStartUpFolder");
                            }
                        }
                    }
                }

                // Each folder, even a missing one, advances progress through the first 0.3; e.g.
                // after the second of five folders the value is 2 / 5 * 0.3 = 0.12.
                internalSetProgress?.Invoke(((double)i / StartPaths.Count) * 0.3);
                i++;
            }

            return Items.Count - oldCount;
        }

        private int CheckRegistry()
        {
            int oldCount = Items.Count();

            List<RegistryKey> roots = new List<RegistryKey>()
            {
                Registry.LocalMachine,
                Registry.CurrentUser
            };

            foreach (RegistryKey root in roots)
            {
                // OpenSubKey gives null for a key that does not exist, and the loop below skips
                // those slots. The backup key lists registry entries that were switched off
                // earlier.
                List<RegistryKey> keys = new List<RegistryKey>()
                {
                    root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"),
                    root.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Run"),
                    root.OpenSubKey(StartUpEntry.BackUpRegistry)
                };

                foreach (RegistryKey key in keys)
                {
                    if (key != null)
                    {
                        int i = 1;
                        foreach (string valueName in key.GetValueNames())
                        {
                            try
                            {
                                StartUpEntry entry = StartUpEntry.FromRegistryKey(valueName, key);
                                if (entry != null)
                                {
                                    Items.Add(entry);
                                }
                            }
                            catch (Exception x)
                            {
                                Logger.Instance.Error("Startup - CheckRegistry");
                                Logger.Instance.Exception(x, "Startup - CheckRegistry");
                            }

                            // Worked value: the 2nd of 4 values, with 3 keys and 2 roots, gives (2
                            // / 4) / 3 / 2 * 0.3 + 0.3 = 0.325.
                            internalSetProgress?.Invoke((((double)i / key.GetValueNames().Length) / keys.Count / roots.Count) * 0.3 + 0.3);
                            i++;
                        }
                        // Each opened subkey is disposed after its values are read; the hive root
                        // keys are not.
                        key.Dispose();
                    }
                }
            }

            return Items.Count - oldCount;
        }

        /// <summary>
        /// Collects tasks depth first: a folder's own tasks, then those of each subfolder,
        /// recursively.
        /// </summary>
        private List<Task> EnumFolderTasks(TaskFolder fld)
        {
            List<Task> taskCollection = new List<Task>();

            foreach (Task t in fld.Tasks)
            {
                taskCollection.Add(t);
            }

            foreach (TaskFolder sfld in fld.SubFolders)
            {
                taskCollection.AddRange(EnumFolderTasks(sfld));
            }

            return taskCollection;
        }

        private int CheckScheduler()
        {
            int oldCount = Items.Count();

            using (TaskService ts = new TaskService())
            {
                List<Task> taskCollection = EnumFolderTasks(TaskService.Instance.RootFolder);

                int i = 1;
                foreach (Task t in taskCollection)
                {
                    try
                    {
                        StartUpEntry entry = StartUpEntry.FromTask(t);
                        if (entry != null)
                        {
                            Items.Add(entry);
                        }
                    }
                    catch (Exception x)
                    {
                        Logger.Instance.Error("Startup - CheckScheduler");
                        Logger.Instance.Exception(x, "CheckScheduler");
                    }

                    // Maps the task position onto the range 0.6 to 0.9; e.g. task 5 of 10 gives 5
                    // / 10 * 0.3 + 0.6 = 0.75.
                    internalSetProgress?.Invoke((((double)i / taskCollection.Count) * 0.3) + 0.6);
                    i++;
                }
            }
            return Items.Count - oldCount;
        }
    }
}
