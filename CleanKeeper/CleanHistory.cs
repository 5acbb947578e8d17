using System;
using System.Collections.Generic;
using System.Linq;
using LorvoTia.Core.Helpers;
using System.IO;

namespace CleanKeeper
{
    /// <summary>
    /// Keeps the moves made by the rules as pairs of source file and destination folder, newest
    /// first. They are stored in history.sgd, one "&lt;|&gt;"-separated pair per line.
    /// </summary>
    public class CleanHistory
    {
        //Singleton pattern
        // Singleton, so the app has just only one instance of this
        public static CleanHistory Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CleanHistory();
                }
                return _instance;
            }
        }

        private CleanHistory()
        {
            Load();
        }

        /// <summary>
        /// Returns the path to the Save Folder
        /// </summary>
        public String SaveFolder
        {
            get
            {
                var saveFolder = LorvoTia.Core.Helpers.AppSettings.AppDataPath + "\\CleanKeeper\\";
                if (!Directory.Exists(saveFolder))
                {
                    Directory.CreateDirectory(saveFolder);
                }
                return saveFolder;
            }
        }

        /// <summary>
        /// Re-reads all data from file and add the entries that where added in this run and are not in it (Add saves them). (All to entries)
        /// </summary>
        public void Reload()
        {
            // Load puts a new list in Entries, so this reference keeps the in-memory entries.
            // Those the file lacks (same Source and Dest) are appended after the loaded ones.
            var added = Entries;
            Load();
            Entries.AddRange(added.Where(a => !Entries.Any(e => e.Source == a.Source && e.Dest == a.Dest)).ToList());
        }

        /// <summary>
        /// Loads all data from file, re-initializes the entries
        /// </summary>
        private void Load()
        {
            Entries = new List<CleanHistoryEntry>();
            var filename = Path.Combine(SaveFolder, "history.sgd");
            if (File.Exists(filename))
            {
                foreach (var line in File.ReadAllLines(filename))
                {
                    var splitted = line.Split(serializeSeparators, StringSplitOptions.None);
                    // Lines that don't split into exactly two parts are skipped silently.
                    if (splitted.Length == 2)
                    {
                        AddLoaded(splitted[0], splitted[1]);
                    }
                }
            }
        }


        public List<CleanHistoryEntry> Entries { get; private set; }

        /// <summary>
        /// Adds an entry (loaded and not touched in this run from the file)
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Dest"></param>
        private void AddLoaded(string Source, string Dest)
        {
            Entries.Add(new CleanHistoryEntry(this, Source, Dest));
        }

        /// <summary>
        /// Adds an entry from this run
        /// </summary>
        /// <param name="FullSourcePath"></param>
        /// <param name="FullDestinationPath"></param>
        public void Add(string FullSourcePath, string FullDestinationPath)
        {
            // Only the folder of the destination is stored. It goes in at index 0 so the newest
            // entry comes first, and it is written at once.
            Entries.Insert(0, new CleanHistoryEntry(this, FullSourcePath, System.IO.Path.GetDirectoryName(FullDestinationPath)));
            Save();
        }

        /// <summary>
        /// Reloads (added on top of the added entries) and saves the History
        /// </summary>
        public void Flush()
        {
            var added = Entries;
            Load();
            Entries.AddRange(added.Where(a => !Entries.Any(e => e.Source == a.Source && e.Dest == a.Dest)).ToList());
            Save();

            Load(); // what was saved, so the next Add saves it again
        }

        /// <summary>
        /// Saves the History
        /// </summary>
        private void Save()
        {
            //Only do something if there are stored entries
            int count = 0;
            // Reverted entries are left out, and at most 100 others are written, newest first
            // since Add inserts at the front. With no lines to write, history.sgd is not touched,
            // so an older file stays as it was.
            List<string> lines = new List<string>();
            foreach (var entry in Entries)
            {
                if (!entry.Reverted)
                {
                    lines.Add(entry.Source + serializeSeparators[0] + entry.Dest);
                    count++;
                }
                //Save just the first hundred to save space
                if (count >= 100)
                {
                    break;
                }
            }
            if (lines.Count > 0)
            {
                File.WriteAllLines(Path.Combine(SaveFolder, "history.sgd"), lines);
            }
        }

        ~CleanHistory()
        {
            Reload();
            Save();
        }

        //Singleton pattern
        // Singleton, so the app has just only one instance of this
        private static CleanHistory _instance = null;

        /// <summary>
        /// Separator for serilization
        /// </summary>
        static string[] serializeSeparators = new string[] { "<|>" };
    }
}
