using System;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Linq;

namespace CleanKeeper
{
    /// <summary>
    /// A rule matches file names by extension list, name substring or both, and moves matching
    /// files into DestinationPath.
    /// </summary>
    public class CleanKeeperRule
    {
        public CleanKeeperRule(string name, string destinationPath, string exts, string nameContains, bool isBase = false)
        {
            Name = name;
            DestinationPath = destinationPath;
            Exts = exts;
            NameContains = nameContains;
            IsBaseRule = isBase;
        }

        /// <summary>
        /// Counts all files that is a match with the Rule
        /// </summary>
        /// <param name="SourcePath"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public int Count(string SourcePath, bool recursive = false)
        {
            int filecounter = 0;
            try
            {
                //Check if Source is a file
                if (File.Exists(SourcePath))
                {
                    if (IsAMatch(Path.GetFileName(SourcePath)))
                        filecounter++;
                }
                //Check if Source is a folder
                else if (Directory.Exists(SourcePath))
                {
                    foreach (var file in Directory.EnumerateFiles(SourcePath, "*.*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    {
                        if (IsAMatch(Path.GetFileName(file)))
                            filecounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }

            return filecounter;
        }

        /// <summary>
        /// Executes the Rule and try to move the file
        /// </summary>
        /// <param name="SourcePath"></param>
        /// <param name="recursive"></param>
        /// <returns>true if something changes</returns>
        public bool Execute(string SourcePath, bool recursive = false)
        {
            bool something = false;
            //First check if the Destination exists
            if (Directory.Exists(DestinationPath))
            {
                try
                {
                    //If the file is already in the right directory, this is an "ok" case to stop recursive move
                    if (String.Compare(Path.GetDirectoryName(SourcePath), DestinationPath, true) != 0)
                    {
                        if (IsAMatch(Path.GetFileName(SourcePath)))
                        {
                            //Add filename to full destination path
                            var fullDestinationPath = Path.Combine(DestinationPath, Path.GetFileName(SourcePath));

                            //Check if there is allready a file with the same name that existst and if one has to overwrite the other one
                            if (File.Exists(fullDestinationPath))
                            {
                                FileInfo smallFile = new FileInfo(fullDestinationPath);
                                FileInfo bigFile = new FileInfo(SourcePath);

                                //Only move if they are both the same size (and have just different names...)
                                if (smallFile.Length == bigFile.Length)
                                {
                                    File.Delete(SourcePath);
                                    CleanHistory.Instance.Add(SourcePath, fullDestinationPath);
                                    something = true;
                                }
                            }
                            else
                            {
                                //All fine, just move it
                                File.Move(SourcePath, fullDestinationPath);
                                CleanHistory.Instance.Add(SourcePath, fullDestinationPath);
                                something = true;
                            }
                        }
                    }
                    else { something = true; }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.Assert(false, ex.Message);
                }
            }
            return something;
        } 

        public string Exts { get; private set; }

        public string DestinationPath { get; private set; }

        /// <summary>
        /// Name of the rule --> use resources if base rule
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                //Check if Name since it cannot cantain the separator
                if (value.Contains("<|>"))
                {
                    _name = value.Replace("<|>", "___");
                }
                //All fine :)
                else
                {
                    _name = value;
                }
            }
        }

        private string _name;

        /// <summary>
        /// Hint combinde with the base informations of the rule
        /// </summary>
        public string Hint
        {
            get
            {
                // Base rules are described by Name; custom ones by which of Exts and NameContains
                // are set.
                if (IsBaseRule)
                {
                    return String.Format(Properties.Resources.BaseHint, Name, DefaultIcons.GetDisplayName(DestinationPath));
                }
                else if (!String.IsNullOrEmpty(Exts))
                {
                    if (!String.IsNullOrEmpty(NameContains))
                        return String.Format(Properties.Resources.CustomExtSearchHint, Exts, NameContains, DefaultIcons.GetDisplayName(DestinationPath));
                    else
                        return String.Format(Properties.Resources.CustomExtHint, Exts, DefaultIcons.GetDisplayName(DestinationPath));
                }
                else
                {
                    return String.Format(Properties.Resources.CustomSearchHint, NameContains, DefaultIcons.GetDisplayName(DestinationPath));
                }
            }
        }

        public bool IsBaseRule { get; private set; }

        public string NameContains { get; private set; }

        /// <summary>
        /// Checks if the filename is a match with the rule
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        private bool IsAMatch(string Filename)
        {
            bool result = false;
            if (!String.IsNullOrEmpty(Exts))
            {
                var extension = Path.GetExtension(Filename).ToLower();
                // Exts is a dot-delimited list such as ".jpg.png.". Appending a dot stops partial
                // hits, so ".jp" looks for ".jp." and misses ".jpg.". Only the file's extension is
                // lowered, so Exts must be lower case. Files without an extension never match
                // here.
                result = extension.Length > 0 && Exts.Contains(extension + ".");
            }
            //Overwrite if we search by Filename
            if (!String.IsNullOrEmpty(NameContains))
            {
                // With both set, extension and name must both match; with NameContains alone, the
                // name is enough. The name is compared without its extension, ignoring case. With
                // neither set, nothing matches.
                result = (result || String.IsNullOrEmpty(Exts)) && Path.GetFileNameWithoutExtension(Filename).ToLower().Contains(NameContains.ToLower());
            }                
            return result;
        }
    }
}
