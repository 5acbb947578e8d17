/*
 * Keeps one shared, ordered list of move rules. RefreshRules reads the user's rules from
 * rules.sgd, one per line. Each line holds five fields split by "<|>", which Serialize and
 * DeSerialize map to and from a rule. Four base rules for the music, pictures, videos and
 * documents folders are then appended. Every change made through Add, Remove, Replace or MoveUp is
 * written back at once by SaveRules. Execute offers each file to the rules in list order, so
 * position in the list sets priority.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LorvoTia.Core.Helpers;

namespace CleanKeeper
{
    public class CleanKeeperRules
    {
        //Singleton pattern
        // Singleton, so the app has just only one instance of this
        public static CleanKeeperRules Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Created on first access; the constructor loads the rules at once, so Rules
                    // is never null afterwards.
                    _instance = new CleanKeeperRules();
                }
                return _instance;
            }
        }

        /// <summary>
        /// All rules for moving stuff
        /// </summary>
        public List<CleanKeeperRule> Rules { get; private set; }

        private CleanKeeperRules()
        {
            RefreshRules();
        }

        /// <summary>
        /// Loads all the Rules, own and default onces
        /// </summary>
        public void RefreshRules()
        {
            // A fresh list, so rules dropped from the file since the last refresh disappear.
            Rules = new List<CleanKeeperRule>();

            //Load all own rules from saved file
            var saveFolder = AppSettings.AppDataPath + "\\CleanKeeper\\";

            // Without a saved file, only the base rules end up in the list.
            if (File.Exists(Path.Combine(saveFolder, "rules.sgd")))
            foreach (var line in File.ReadAllLines(Path.Combine(saveFolder, "rules.sgd")))
            {
                // Each line is parsed on its own, so a line that fails to parse is skipped and the
                // rest still load.
                try
                {
                    var newRule = DeSerialize(line);
                    // DeSerialize gives null when a line doesn't split into exactly five fields.
                    if (newRule != null)
                        Rules.Add(newRule);
                }
                catch (Exception ex)
                {
                    Debug.Assert(false, ex.Message);
                }
            }

            //Create Base Rules
            var audio = new CleanKeeperRule(CleanKeeper.Properties.Resources.Audio, Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), AudioExts, "", true);
            // Each base rule has an empty NameContains, so it matches by its extension list alone.
            // IsBaseRule keeps it out of the save file.
            var photos = new CleanKeeperRule(CleanKeeper.Properties.Resources.Photos, Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), ImageExts, "", true);
            var videos = new CleanKeeperRule(CleanKeeper.Properties.Resources.Videos, Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), VideoExts, "", true);
            var documents = new CleanKeeperRule(CleanKeeper.Properties.Resources.Documents, Environment.GetFolderPath(Environment.SpecialFolder.Personal), DocumentExts, "", true);

            //Add missing base rules
            if (!Rules.Contains(audio)) Rules.Add(audio);
            // The base rules are appended after the loaded user rules, so Execute tries the user
            // rules first.
            if (!Rules.Contains(photos)) Rules.Add(photos);
            if (!Rules.Contains(videos)) Rules.Add(videos);
            if (!Rules.Contains(documents)) Rules.Add(documents);
        }

        /// <summary>
        /// Saves all own rules with save file
        /// </summary>
        private void SaveRules()
        {
            // The folder is created first, so writing the file can't fail for want of it.
            var saveFolder = AppSettings.AppDataPath + "\\CleanKeeper\\";
            if (!Directory.Exists(saveFolder))
            {
                Directory.CreateDirectory(saveFolder);
            }

            var lines = new List<string>();
            foreach (var rule in Rules)
            {
                // Base rules are rebuilt by RefreshRules, so only the user's own rules are stored.
                if (!rule.IsBaseRule)
                {
                    lines.Add(Serialize(rule));
                }
            }
            // With no user rules left, an existing file is deleted, so removed rules don't come
            // back on the next load.
            if (lines.Count > 0)
            {
                File.WriteAllLines(Path.Combine(saveFolder, "rules.sgd"), lines);
            }
            else if (File.Exists(Path.Combine(saveFolder, "rules.sgd")))
            {
                File.Delete(Path.Combine(saveFolder, "rules.sgd"));
            }
        }

        ~CleanKeeperRules()
        {
            // Saves when the garbage collector finalizes the instance; when that happens is up to
            // the runtime.
            SaveRules();
        }

        /// <summary>
        /// Executes all rules and try to move the file
        /// </summary>
        /// <param name="SourcePath"></param>
        /// <param name="recursive"></param>
        /// <returns>true if something changes</returns>
        public bool Execute(string SourcePath, bool recursive = false)
        {
            // Becomes true when any file is moved, removed as a duplicate, or found already
            // sitting in a matching rule's destination folder.
            bool something = false;

            try
            {
                //Check if Source is a file
                if (File.Exists(SourcePath))
                {
                    foreach (var rule in Rules)
                    {
                        // The rule's own Execute also returns true for a file already in its
                        // destination, and that too stops the search. For example, a .jpg already
                        // in the pictures folder is never offered to later rules.
                        if (rule.Execute(SourcePath))
                        {
                            something = true;
                            break;
                        }
                    }
                }
                //Check if Source is a folder
                else if (Directory.Exists(SourcePath))
                {
                    // The recursive flag only chooses which files are listed; each rule is then
                    // applied to one file at a time.
                    foreach (var file in Directory.EnumerateFiles(SourcePath, "*.*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    {
                        foreach (var rule in Rules)
                        {
                            if (rule.Execute(file))
                            {
                                something = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Assert(false, ex.Message);
            }
            return something;
        }

        /// <summary>
        /// Each extension is wrapped in dots and the list ends with a dot, because a rule looks up
        /// the file's lowercased extension followed by ".". For example, ".tif" becomes ".tif.",
        /// which doesn't match inside ".tiff.".
        /// </summary>
        private static readonly string ImageExts = ".jpg.jpeg.tiff.tif.bmp.png.gif.3fr.ari.arw.bay.crw.cr2.cap.dcs.dcr.dng.drf.eip.erf.fff.iiq.k25.kdc.mdc.mef.mos.mrw.nef.nrw.obm.orf.pef.ptx.pxn.r3d.raf.raw.rwl.rw2.rwz.sr2.srf.srw.x3f.";
        private static readonly string VideoExts = ".mpg.mpeg.mov.3gp.asf.wmv.avi.divx.dvr-ms.flv.f4v.f4p.f4a.f4b.mkv.k3d.mka.mks.mp4.qt.m2p.ts.m4r.ogv.rm.m4v.";
        private static readonly string AudioExts = ".mp3.mpa.wma.wav.aif.aiff.aifc.m4a.m4p.ra.m4b.";
        private static readonly string DocumentExts = ".doc.docm.docx.dot.dotm.dotx.odt.pdf.rtf.txt.wps.ods.pdf.prn.xla.xlam.xls.xlsb.xlsm.xlsx.xlt.xlw.odp.pot.potm.potx.ppa.ppam.pps.ppsm.ppsx.ppt.pptm.pptx.";


        public CleanKeeperRule DeSerialize(string Serialized)
        {
            // The separator is the same one the rule's Name setter strips out of names, so a name
            // can't add fields.
            var splits = Serialized.Split(serializeSeparators, StringSplitOptions.None);
            if (splits.Length != 5)
            {
                return null;
            }
            // bool.Parse throws on anything but True or False, and RefreshRules catches that for
            // the line.
            return new CleanKeeperRule(splits[0], splits[1], splits[2], splits[3], bool.Parse(splits[4]));
        }

        public string Serialize(CleanKeeperRule rule) 
        {
            // The field order must match the indices DeSerialize reads: name, destination,
            // extensions, name filter, base flag.
            return string.Join(serializeSeparators[0], new string[]
                {
                    rule.Name,
                    rule.DestinationPath,
                    rule.Exts,
                    rule.NameContains,
                    rule.IsBaseRule.ToString()
                });
        }

        //Singleton pattern
        // Singleton, so the app has just only one instance of this
        private static CleanKeeperRules _instance = null;

        /// <summary>
        /// Separator for serilization
        /// </summary>
        static string[] serializeSeparators = new string[] { "<|>" };

        public bool IsFirst(CleanKeeperRule rule)
        {
            // Also false when the rule is missing from the list, since IndexOf then returns -1.
            return (Rules.IndexOf(rule) == 0);
        }

        public void Remove(CleanKeeperRule rule)
        {
            // Saves right away, also when the rule wasn't in the list.
            Rules.Remove(rule);
            SaveRules();
        }

        public void Add(CleanKeeperRule rule)
        {
            // A new rule goes to the end of the list, so it is tried after all others until MoveUp
            // raises it.
            Rules.Add(rule);
            SaveRules();
        }

        /// <summary>
        /// Replaces the specified oldRule with the new onRule.
        /// If not found, nothing is changed
        /// </summary>
        public void Replace(CleanKeeperRule oldRule, CleanKeeperRule newRule)
        {
            var i = Rules.IndexOf(oldRule);
            if (i >= 0)
            {
                // Inserting at the old index pushes the old rule one place down, so the new rule
                // takes its position. Remove then drops the old rule and saves.
                Rules.Insert(i, newRule);
                Remove(oldRule);
            }
        }

        public void MoveUp(CleanKeeperRule rule)
        {
            var i = Rules.IndexOf(rule);
            // The first rule, or one not in the list, is left alone.
            if (i > 0)
            {
                Rules.Remove(rule);
                // Swaps places with its predecessor: a rule at index 2 moves to 1, and the rule
                // that was at 1 moves to 2.
                Rules.Insert((i - 1), rule);
                SaveRules();
            }
        }

    }
}
